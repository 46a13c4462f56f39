/*
 * Starts the hole-in-the-wall scene: it stores the end callback, activates each listed object and
 * passes the final points to that callback. When the loader asks for a tutorial, it sets the
 * minigame to not standalone, shows its tutorial and clears the flag so the tutorial appears only
 * once.
 */
using UnityEngine;

namespace Mibelia
{
    public class HoleInTheWallManager : MinigameManager
    {
        public GameObject[] minigameObjects;
        System.Action<int> onEndAction;

        public override void StartMinigame(System.Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            foreach (GameObject o in minigameObjects)
            {
                o.SetActive(true);
            }

            MinigameLoader loader = FindObjectOfType<MinigameLoader>();
            HoleInTheWallMinigame minigame = FindObjectOfType<HoleInTheWallMinigame>();

            
            // Without the tutorial flag, this method makes no call on the minigame.
            if (loader && loader.showTutorial)
            {
                minigame.SetStandAlone(false);
                minigame.ShowTutorial();
                loader.showTutorial = false;
            }
        }

        public override void MinigameEnd(int points)
        {
            onEndAction?.Invoke(points);
        }
    }
}
