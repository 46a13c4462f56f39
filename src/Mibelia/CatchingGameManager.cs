/*
 * Connects the minigame framework to the CatchingGame in the scene. It stores the end callback,
 * then either shows the tutorial (once, clearing the loader's flag) or starts play directly. It
 * forwards the final points back through the callback and stops the game on unload.
 */
using UnityEngine;

namespace Mibelia
{
    public class CatchingGameManager : MinigameManager
    {
        System.Action<int> onEndAction;
        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null) {
            onEndAction = endAction;
            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            // If there is no MinigameLoader, neither the tutorial nor the game starts.
            if(loader) {
                if (loader.showTutorial)
                {
                    FindObjectOfType<CatchingGame>().ShowTutorial();
                    // Clearing the flag means later starts skip the tutorial.
                    loader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<CatchingGame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points) {
            // Does nothing if StartMinigame was never called.
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<CatchingGame>().StopGame();
        }
    }
}
