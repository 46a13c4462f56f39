/*
 * Adapts the boxing minigame to MinigameManager. StartMinigame stores the end callback, activates
 * the listed objects, and shows instructions only when MinigameLoader's showTutorial is set,
 * clearing it so they appear once. MinigameEnd passes the points to the stored callback, if any.
 */
using UnityEngine;

namespace Mibelia
{
    public class BoxingManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        private System.Action<int> onEndAction;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            foreach (GameObject g in minigameObjects)
            {
                g.SetActive(true);
            }

            MinigameLoader missionManager = FindObjectOfType<MinigameLoader>();
            if (missionManager && missionManager.showTutorial)
            {
                FindObjectOfType<BoxingMinigame>().ShowExerciseInstructions();
                missionManager.showTutorial = false;
            }
            else
            {
                FindObjectOfType<BoxingMinigame>().SkipExerciseInstructions();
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
