/*
 * Starts the grocery unpacking game through the minigame loader, showing the tutorial first when
 * the loader asks for it, and passes the final score to the callback it was given.
 */
using UnityEngine;
using System;

namespace Mibelia
{
    public class GroceryUnpackingManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();

            if (minigameLoader != null)
            {
                // The tutorial flag is cleared after one use, so the next start goes straight to
                // the game; if no loader is found, nothing is started.
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<GroceryUnpackingMinigame>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<GroceryUnpackingMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<GroceryUnpackingMinigame>().StopGame();
        }
    }
}
