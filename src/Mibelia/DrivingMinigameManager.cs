/*
 * Connects the driving minigame to the shared minigame flow. StartMinigame keeps the end callback
 * and, when a MinigameLoader is present, shows the DrivingMinigame tutorial the first time (then
 * clears showTutorial) or starts the game directly. DrivingMinigame.GameEnding calls MinigameEnd
 * with the score for the callback, and MinigameUnload stops the game's coroutines.
 */
using UnityEngine;

namespace Mibelia
{
    public class DrivingMinigameManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private System.Action<int> onEndAction = null;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            var minigameLoader = FindObjectOfType<MinigameLoader>();

            if (minigameLoader)
            {
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<DrivingMinigame>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<DrivingMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<DrivingMinigame>().StopGame();
        }
    }
}
