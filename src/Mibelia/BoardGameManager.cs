/*
 * Launches the board game for the minigame loader. StartMinigame keeps the end callback. When a
 * MinigameLoader exists, it either shows the tutorial once, clearing the loader's flag so later
 * runs skip it, or starts play directly. BoardGame reports its points through MinigameEnd, which
 * forwards them to the callback, and MinigameUnload stops the game's coroutines.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class BoardGameManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();

            if (minigameLoader)
            {
                if (minigameLoader.showTutorial)
                {
                    FindObjectOfType<BoardGame>().ShowTutorial();
                    minigameLoader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<BoardGame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<BoardGame>().StopGame();
        }
    }
}
