/*
 * Bridges the stand-still minigame and its caller: it stores the end callback, activates the
 * minigame objects, shows the tutorial once, and passes the final points back through the
 * callback.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class StayStillManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            foreach (GameObject g in minigameObjects)
                g.SetActive(true);

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            // The tutorial shows only while the loader flag is set, which is then cleared.
            if (loader && loader.showTutorial)
            {
                FindObjectOfType<StayStill>().ShowGameInstructions();
                loader.showTutorial = false;
            }
        }

        public override void MinigameEnd(int points)
        {
            // Before StartMinigame has been called there is no callback, so the points go nowhere.
            onEndAction?.Invoke(points);
        }
    }
}
