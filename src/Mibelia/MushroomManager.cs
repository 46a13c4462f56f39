/*
 * Starts the mushroom minigame and later reports its result. StartMinigame stores the caller's end
 * callback, activates the minigame objects and either shows the MushroomPicker tutorial or starts
 * play. It shows the tutorial only once, because it clears the loader's flag. MinigameEnd passes
 * the points to the stored callback, if any.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class MushroomManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;
        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            foreach (GameObject g in minigameObjects)
            {
                g.SetActive(true);
            }

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            MushroomPicker mushroomPicker = FindObjectOfType<MushroomPicker>();

            // With no MinigameLoader in the scene play starts directly, without the tutorial.
            if (loader && loader.showTutorial)
            {
                mushroomPicker.ShowTutorial();
                loader.showTutorial = false;
            }
            else
            {
                mushroomPicker.OnGameStart();
            }
        }

        public override void MinigameEnd(int points)
        {
            if (onEndAction != null)
            {
                onEndAction(points);
            }
        }
    }
}
