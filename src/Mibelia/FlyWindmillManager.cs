/*
 * Starts the fly-swim minigame. It activates the minigame's scene objects, passes the exercise to
 * the FlySwimMinigame, and then either shows the exercise instructions once (clearing the loader's
 * showTutorial flag) or starts play directly. MinigameEnd forwards the score to the stored
 * callback.
 */
using System;
using UnityEngine.Events;
using UnityEngine;

namespace Mibelia
{
    public class FlyWindmillManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        private Action<int> onEndAction;
        public override void StartMinigame(Action<int> endAction,ExerciseCustom exercise=null)
        {
            this.onEndAction = endAction;
            foreach (GameObject go in this.minigameObjects)
            {
                go.SetActive(true);
            }
            
            // Without a MinigameLoader in the scene, the game starts directly.
            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            if (loader && loader.showTutorial)
            {
                FindObjectOfType<FlySwimMinigame>().SetExercise(exercise);
                FindObjectOfType<FlySwimMinigame>().ShowExerciseInstructions(exercise);
                loader.showTutorial = false;
            }
            else
            {
                FindObjectOfType<FlySwimMinigame>().SetExercise(exercise);
                FindObjectOfType<FlySwimMinigame>().StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            this.onEndAction?.Invoke(points);
        }
    }
}
