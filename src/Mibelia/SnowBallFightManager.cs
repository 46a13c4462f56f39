/*
 * Starts the snowball game through the minigame loader, with the tutorial first when requested. It
 * passes the final score to the stored callback and stops the game's coroutines on unload.
 */
using UnityEngine;
using System;

namespace Mibelia
{
    public class SnowBallFightManager : MinigameManager
    {
        private Action<int> onEndAction;

        private void Start()
        {

        }

        void Update()
        {

        }

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();

            if (minigameLoader != null)
            {
                // showTutorial is cleared after use, so later starts skip the tutorial; without a
                // loader, nothing starts.
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<SnowBallFight>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<SnowBallFight>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<SnowBallFight>().StopGame();
        }
    }
}
