/*
 * Launches the boot-throw minigame. StartMinigame stores the callback to invoke at the end. If a
 * MinigameLoader is present, it shows the tutorial once and then clears the loader's flag, or
 * otherwise starts directly; without a loader, nothing is started. MinigameEnd passes the points
 * to the stored callback, and MinigameUnload tells the game to stop.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class BootThrowManager : MinigameManager
    {
        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();

            if (minigameLoader)
            {
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<BootThrowMinigame>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<BootThrowMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<BootThrowMinigame>().StopGame();
        }
    }
}
