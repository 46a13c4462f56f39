/*
 * Starts the basketball minigame for a caller and keeps its end callback. If a MinigameLoader
 * exists, it shows the tutorial once and clears the loader's flag, or else starts play directly.
 * MinigameEnd passes points to the stored callback, and MinigameUnload stops the game.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace Mibelia
{
    public class BasketballManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        Action<int> onEndAction;
        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            var loader = FindObjectOfType<MinigameLoader>();
            // The else binds to the inner showTutorial test, so with no loader nothing starts.
            if (loader)
                if (loader.showTutorial)
                {
                    FindObjectOfType<BasketballMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<BasketballMinigame>().StartGame();
                }

        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<BasketballMinigame>().StopGame();
        }
    }
}
