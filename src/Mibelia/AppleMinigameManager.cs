/*
 * Connects the apple minigame to the shared minigame flow. StartMinigame stores the end callback
 * and, if a MinigameLoader exists, either shows the AppleMinigame tutorial once (clearing the
 * loader's showTutorial flag) or starts the game directly. MinigameEnd passes the points to the
 * stored callback, and MinigameUnload stops the AppleMinigame.
 */
using UnityEngine;

namespace Mibelia
{
    public class AppleMinigameManager : MinigameManager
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
                    FindObjectOfType<AppleMinigame>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<AppleMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            // Basket full OR stop signal received!
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<AppleMinigame>().StopGame();
        }
    }
}
