/*
 * Starts the dodgeball minigame according to the loader's tutorial flag and relays its final
 * points to the callback given at start.
 */
using UnityEngine;

namespace Mibelia
{
    public class DodgeballManager : MinigameManager
    {
        private System.Action<int> onEndAction;

        private void Start()
        {
        }

        private void Update()
        {
        }

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            var loader = Object.FindObjectOfType<MinigameLoader>();
            if (loader)
            {
                // The tutorial is shown once: the flag is cleared so the next start goes straight
                // to the game. With no MinigameLoader in the scene, nothing starts.
                if (loader.showTutorial)
                {
                    Object.FindObjectOfType<DodgeBallMinigame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                    Object.FindObjectOfType<DodgeBallMinigame>().StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            // Does nothing if no callback was stored by StartMinigame.
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            Object.FindObjectOfType<DodgeBallMinigame>().StopGame();
        }
    }
}
