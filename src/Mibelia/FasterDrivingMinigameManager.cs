using System;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Chooses between the tutorial and a direct start depending on the loader's flag, and passes
    /// the final score to the caller.
    /// </summary>
    public class FasterDrivingMinigameManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            // Without a loader neither the tutorial nor the game is started from here.
            if (loader)
            {
                // The boolean is set by the loader. If it's true this minigame is played first and we show the instructions for it.
                if (loader.showTutorial)
                {
                    FindObjectOfType<FasterDrivingMinigame>().ShowTutorial();
                    loader.showTutorial = false; // Set to false so the tutorial isn't opened for other minigames
                }
                else // If this minigame isn't played first
                {
                    FindObjectOfType<FasterDrivingMinigame>().StartGame(); // Just launch the game, don't show instructions
                }
            }

        }

        public override void MinigameEnd(int points)
        {
            // The callback may be null if StartMinigame was never called, so it is invoked with ?.
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<FasterDrivingMinigame>().StopGame();
        }
    }
}
