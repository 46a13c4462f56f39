/*
 * Connects the skiing minigame to the shared minigame flow. StartMinigame stores the end callback
 * and starts SkiingMiniGame, with the tutorial first if the MinigameLoader asks for it.
 * MinigameEnd forwards the final score to the stored callback.
 */
using Mibelia;
using UnityEngine;

namespace Mibelia
{
    public class SkiingMinigameManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        System.Action<int> onEndAction;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            // Store reference to a function that gets called when the minigame ends
            onEndAction = endAction;

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();

            if (loader)
            {
                // The tutorial shows once: the loader flag is cleared so the next start goes
                // straight to the game. If no MinigameLoader exists, neither path runs.
                if (loader.showTutorial)
                {
                    FindObjectOfType<SkiingMiniGame>().ShowTutorial();
                    loader.showTutorial = false;
                }
                else
                {


                    FindObjectOfType<SkiingMiniGame>().StartGame();
                }
            }


        }

        /// <summary>
        /// Called from SkiingMiniGame's GameEnding. The null-conditional call makes this do nothing
        /// if StartMinigame never stored a callback.
        /// </summary>
        public override void MinigameEnd(int points)
        {
            //Call the stored end action with the points earned
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            FindObjectOfType<SkiingMiniGame>().StopGame();
        }
    }
}
