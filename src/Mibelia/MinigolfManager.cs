/*
 * Connects the minigame loader to MinigolfMinigame. StartMinigame stores the end callback and
 * either opens the tutorial (only once, clearing the loader's flag) or starts play directly.
 * MinigameEnd forwards the points to that callback, and MinigameUnload stops the game.
 */
using UnityEngine;

namespace Mibelia
{
    public class MinigolfManager : MinigameManager
    {
        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();
            // Without a MinigameLoader in the scene, neither the tutorial nor the game starts,
            // although the end callback is still stored.
            if (minigameLoader)
            {
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<MinigolfMinigame>().ShowTutorial();
                    // Clearing the flag makes the next StartMinigame call skip the tutorial and
                    // start the game directly.
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<MinigolfMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            // Null-conditional, so a call before StartMinigame has stored a callback does nothing.
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<MinigolfMinigame>().StopGame();
        }

        

        public GameObject[] minigameObjects;

        private System.Action<int> onEndAction;
    }
}
