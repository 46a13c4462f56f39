/*
 * Connects the loader to HandBallMinigame. It stores the end callback, starts the game with or
 * without the tutorial, and forwards the final points.
 */
using UnityEngine;

namespace Mibelia
{
    public class HandBallManager : MinigameManager
    {
        private System.Action<int> onEndAction;

        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }
        
        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            var loader = FindObjectOfType<MinigameLoader>();
            if (loader)
            {
                // Clearing showTutorial means only the first start shows the tutorial. Without a
                // MinigameLoader, the game is not started.
                if (loader.showTutorial)
                {
                    FindObjectOfType<HandBallMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                    FindObjectOfType<HandBallMinigame>().StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            // Halts the minigame's coroutines.
            FindObjectOfType<HandBallMinigame>().StopGame();
        }
    }
}
