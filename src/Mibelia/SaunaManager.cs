/*
 * Starts the sauna minigame for the surrounding minigame flow by activating its objects, then
 * either showing the tutorial once (clearing the loader's flag) or starting play directly. Final
 * points go to the StartMinigame callback; unloading stops the game.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class SaunaManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            foreach (GameObject m in minigameObjects)
            {
                m.SetActive(true);
            }


            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            // Without a MinigameLoader the objects are activated, but neither the tutorial nor the
            // game starts.
            if (loader)
            {
                if (loader.showTutorial)
                {
                    FindObjectOfType<SaunaMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                    FindObjectOfType<SaunaMinigame>().StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<SaunaMinigame>().StopGame();
        }
    }
}
