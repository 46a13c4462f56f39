/*
 * Activates the lever minigame's scene objects, hands it the optional custom exercise and starts
 * it, with the tutorial first when the loader requests it. MinigameEnd passes the score on to the
 * stored callback.
 */
using UnityEngine;
using System;

namespace Mibelia
{
    public class LeverManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private Action<int> onEndAction;

        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            foreach (GameObject obje in minigameObjects)
            {
                obje.SetActive(true);
            }

            MinigameLoader minigameLoader = UnityEngine.Object.FindObjectOfType<MinigameLoader>();
            LeverMinigame leverMinigame = FindObjectOfType<LeverMinigame>();
            leverMinigame.SetExercise(exercise);

            // Unlike the other managers, a missing loader still starts the game directly, just
            // without a tutorial.
            if (minigameLoader != null && minigameLoader.showTutorial)
            {
                leverMinigame.ShowTutorial();
                minigameLoader.showTutorial = false;
            }
            else
            {
                leverMinigame.StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }        

        private void OnEnable()
        {

        }

        private void OnDisable()
        {

        }
    }
}
