/*
 * Starts the baseball minigame when asked and passes its final score back through the callback
 * stored by StartMinigame.
 */
using UnityEngine;
using Mibelia;
using TMPro;
using UnityEngine.Events;

namespace Mibelia
{
    public class BaseballManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private System.Action<int> onEndAction;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();

            if (loader)
            {
                // The tutorial shows on the first start only, since the loader flag is cleared
                // here so later starts skip to the game. If no MinigameLoader exists, nothing
                // starts.
                if (loader.showTutorial)
                {
                    FindObjectOfType<BaseballMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                {
                    FindObjectOfType<BaseballMinigame>().StartGame();
                }
            }
        }

        public override void MinigameEnd(int points)
        {
            // This call is skipped if no callback was stored.
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            // Stops the minigame's running coroutines.
            FindObjectOfType<BaseballMinigame>().StopGame();
        }
    }
}
