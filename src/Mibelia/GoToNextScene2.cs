/*
 * On start, if enabled, sends the game to the main menu and then to the configured level, with a
 * 10-second delay before the level load.
 */
using UnityEngine;

namespace Mibelia
{
    public class GoToNextScene2 : MonoBehaviour
    {
        public bool goToNextScene = true;
        public float delay;

        void Start()
        {
            if (goToNextScene)
                GoToScene(delay);
        }


        private void GoToScene(float delay)
        {
            SceneController.instance.MenuToLevel(JSONHandler.instance.currentConfig.GameSettings.level, 10f);
        }
    }
}
