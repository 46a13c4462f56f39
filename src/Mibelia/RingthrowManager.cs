/*
 * Starts the ring toss for the minigame system and reports its score back. StartMinigame stores
 * the end callback and either shows the tutorial or starts play. MinigameEnd forwards points to
 * that callback, and MinigameUnload stops the game's coroutines.
 */
using System;
using UnityEngine;
using PriteFen;
using Mibelia;

namespace Mibelia
{
    public class RingthrowManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        private Action<int> onEndAction;

        //If tutorial checkbox is ticked and if showTutorial is true, finds the tutorial view objects
        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();

            if (minigameLoader)
            {
                // The tutorial shows once because the loader's flag is cleared, so later starts go
                // straight to StartGame. Without a loader, nothing is started.
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<RingThrowMinigame>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<RingThrowMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        //Stopping the game
        public override void MinigameUnload()
        {
            FindObjectOfType<RingThrowMinigame>().StopGame();
        }
    }
}
