/*
 * Connects the minigame loader to the math runner. StartMinigame stores the completion callback
 * and either shows the tutorial or starts play. MinigameEnd passes the final points to that
 * callback, and MinigameUnload stops the runner's coroutines.
 */
using System;
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class MathRunnerManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();
            // If no loader is in the scene, neither the tutorial nor the game is started.
            if (minigameLoader)
            {
                if (minigameLoader.showTutorial)
                {
                    //Tutorial?
                    FindObjectOfType<MathRunnerMinigame>().ShowTutorial();
                    // Clearing the flag shows the tutorial only on the first start that finds it
                    // set.
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    //NoTutorial?
                    FindObjectOfType<MathRunnerMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<MathRunnerMinigame>().StopGame();
        }
    }
}
