/*
 * Connects the ski game to the minigame system. StartMinigame keeps the end callback and either
 * shows the tutorial or starts play. SkiMiniGame later calls MinigameEnd with its points, which go
 * to that callback, and MinigameUnload stops the game's coroutines.
 */
using System;
using UnityEngine;
using PriteFen;
using Mibelia;

namespace Mibelia
{
    public class SkiMiniGameManager : MinigameManager
    {
        private Action<int> onEndAction;

        void Start()
        {

        }

        void Update()
        {

        }

        //If showtutorial is true, it opnes the tutorial and sets showtutorial to false. Otherwise game starts
        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();

            if (minigameLoader)
            {
                // The loader flag is cleared after the tutorial is shown, so only the first start
                // shows it. If no loader is found, nothing is started.
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<SkiMiniGame>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<SkiMiniGame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<SkiMiniGame>().StopGame();
        }
    }
}
