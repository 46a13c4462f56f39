/*
 * Starts and stops the woodcutting minigame for the minigame loader and stores the end callback
 * that MinigameEnd invokes. The tutorial shows only when the loader's flag is set, and the flag is
 * cleared so later starts go straight to play.
 */
using UnityEngine;
using System;
using Mibelia;

namespace Mibelia
{
    public class WoodcuttingManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            MinigameLoader loader = FindObjectOfType<MinigameLoader>();

            // If no loader is found, neither the tutorial nor the game starts.
            if (loader)
            {
                if (loader.showTutorial)
                {
                    FindObjectOfType<WoodcuttingMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                    FindObjectOfType<WoodcuttingMinigame>().StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<WoodcuttingMinigame>().StopGame();
        }
    }
}
