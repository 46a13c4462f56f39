/*
 * Starts and stops the template minigame for the loader. StartMinigame stores the end callback and
 * shows the tutorial when the loader asks for it, otherwise it starts play; MinigameEnd forwards
 * points to that callback.
 */
using UnityEngine;
using System;

namespace Mibelia
{
    public class TemplateManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            MinigameLoader loader = FindObjectOfType<MinigameLoader>();

            if (loader)
            {
                if (loader.showTutorial)
                {
                    FindObjectOfType<TemplateMinigame>().ShowTutorial();
                    // Clearing the flag makes later starts skip the tutorial.
                    loader.showTutorial = false;
                }
                else
                    FindObjectOfType<TemplateMinigame>().StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<TemplateMinigame>().StopGame();
        }
    }
}
