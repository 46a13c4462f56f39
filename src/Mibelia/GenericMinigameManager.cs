/*
 * Gives a minigame component on this GameObject its start or tutorial call, an optional exercise,
 * and the callback that receives the final points. The callback is stored before any other step,
 * so MinigameEnd can still report points if setup stops early.
 */
using UnityEngine;

namespace Mibelia
{
    public class GenericMinigameManager : MinigameManager
    {
        System.Action<int> onEndAction;

        IMinigame minigame;
        IExerciseCustomisable exerciseCustomisable;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;
            MinigameLoader loader = FindObjectOfType<MinigameLoader>();

            // Without a MinigameLoader in the scene nothing more happens here: no component
            // lookup, no exercise and no game start.
            if (loader) 
            {
                minigame = GetComponent<IMinigame>();
                exerciseCustomisable = GetComponent<IExerciseCustomisable>();

                if (minigame == null)
                {
                    Debug.LogError("Could not find minigame");
                    return;
                }

                if (exercise != null && exerciseCustomisable != null)
                {
                    exerciseCustomisable.SetExercise(exercise);
                }

                // The loader flag is cleared after one tutorial, so a later start goes straight to
                // StartGame.
                if (loader.showTutorial)
                {
                    minigame.ShowTutorial();
                    loader.showTutorial = false;
                }
                else minigame.StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }

        public override void MinigameUnload()
        {
            minigame.StopGame();
        }
    }
}
