/*
 * Starts the jumping arcade minigame on request and passes its final score back through the
 * callback given to StartMinigame.
 */
using UnityEngine;
using Mibelia;
using TMPro;
using UnityEngine.Events;

namespace Mibelia
{
    public class ArcadeManager : MinigameManager
    {
        private System.Action<int> onEndAction;

        void Start()
        {

        }

        void Update()
        {

        }

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();

            if (loader)
            {
                // Only the first start opens the tutorial, because the loader flag is cleared here
                // and later starts go straight to the game. If there is no MinigameLoader, nothing
                // starts.
                if (loader.showTutorial)
                {
                    FindObjectOfType<ArcadeMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<ArcadeMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            // Does nothing if StartMinigame never stored a callback.
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            // Stops the running game's coroutines, which include the tutorial, the obstacle chain
            // and the end screen.
            FindObjectOfType<ArcadeMinigame>().StopGame();
        }
    }
}
