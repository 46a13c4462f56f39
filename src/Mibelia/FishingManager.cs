using System;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Shows the fishing level objects and starts either the fishing tutorial or the game, then
    /// passes the final points to the end callback.
    /// </summary>
    public class FishingManager : MinigameManager
    {
        // The minigame object is referenced from the game hierarchy
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            
            // make the object visible and find the fishing minigame from it
            foreach (var minigameObject in minigameObjects)
            {
                minigameObject.SetActive(true);
            }
            // FindObj called since the level could be disabled and wont be found otherwise
            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();
            // If no MinigameLoader is found, the objects are shown but neither the tutorial nor
            // the game starts.
            if (minigameLoader)
            {
                if (minigameLoader.showTutorial)
                {
                    var minigame = FindObjectOfType<FishingMinigame>();
                    minigame.ShowTutorial();

                    // The tutorial flag is cleared so that the next start goes straight into the
                    // game. This run waits for the tutorial to start the game.
                    minigameLoader.showTutorial = false;
                    return;
                }

                FindObjectOfType<FishingMinigame>().StartGame();
            }
        }

        /// <summary>
        /// Called by the minigame itself to end the level
        /// </summary>
        public override void MinigameEnd(int points)
        {
            // If StartMinigame has not been called, there is no callback and the points are
            // dropped.
            onEndAction?.Invoke(points);
        }
    }
}
