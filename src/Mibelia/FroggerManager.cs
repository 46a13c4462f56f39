/*
 * Starts Frogger through the scene's MinigameLoader, either showing the tutorial once (clearing
 * the loader's flag) or starting play directly; without a loader nothing starts. MinigameEnd hands
 * the score to the stored callback, and MinigameUnload stops the game's coroutines.
 */
using System;
using UnityEngine.Events;
using UnityEngine;

namespace Mibelia
{
    public class FroggerManager : MinigameManager
    {
        private Action<int> onEndAction;
        private void Start()
        {
            
        }

        private void Update()
        {
            
        }

        public override void StartMinigame(Action<int> endAction,ExerciseCustom exercise=null)
        {
            onEndAction = endAction;

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            if (loader)
            {
                if (loader.showTutorial)
                {
                    FindObjectOfType<FroggerMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<FroggerMinigame>().StartGame();       
                }
            }
        }

        /// <summary>
        /// FroggerMinigame calls this once its end screen has been shown.
        /// </summary>
        public override void MinigameEnd(int points)
        {
            this.onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<FroggerMinigame>().StopGame();
        }
    }
}
