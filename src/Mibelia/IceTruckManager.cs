/*
 * Starts and ends the ice truck minigame for its host. StartMinigame stores the end callback,
 * activates the minigame objects, then either shows the truck's tutorial once or starts play
 * directly. MinigameEnd forwards the points to that callback.
 */
using UnityEngine;

namespace Mibelia{
    public class IceTruckManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        System.Action<int> onEndAction;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            foreach (GameObject gameObject in minigameObjects)
            {
                // Activation comes before the lookups below, since FindObjectOfType skips inactive
                // objects.
                gameObject.SetActive(true);
            }

            MinigameLoader minigameLoader = FindObjectOfType<MinigameLoader>();
            IceTruck truck = FindObjectOfType<IceTruck>();

            if (minigameLoader && minigameLoader.showTutorial)
            {
                truck.ShowTutorial();
                // Clearing the flag makes later starts skip the tutorial.
                minigameLoader.showTutorial = false;
            }
            else
            {
                truck.StartGame();
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }
    }
}
