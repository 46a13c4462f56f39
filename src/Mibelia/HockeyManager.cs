/*
 * Starts the hockey scene: it turns off fog, stores the end callback, activates each listed object
 * and passes the minigame's points to that callback.
 */
using UnityEngine;

namespace Mibelia
{
    public class HockeyManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        System.Action<int> onEndAction;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            RenderSettings.fog = false;
            onEndAction = endAction;

            foreach (GameObject o in minigameObjects) {
                o.SetActive(true);
            }

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            

            // This only clears the loader's tutorial flag; HockeyMinigame.Start opens the hockey
            // tutorial on its own.
            if (loader && loader.showTutorial)
            {
                loader.showTutorial = false;
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }
    }
}
