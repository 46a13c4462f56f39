/*
 * Inspector-configured trigger that, optionally at Start, asks the SceneController to load either
 * the next build index or the level from the current configuration after delay seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mibelia
{
    public class SceneLoader : MonoBehaviour
    {
        public bool loadSceneOnEnable = false;
        public float delay = 0;

        public SceneController.Scenes sceneToBeLoaded;
        public bool loadSceneWithNextIndex = false;

        void Start()
        {
            if (loadSceneOnEnable)
            {
                LoadScene();
            }
        }

        public void OnMouseUp()
        {
        }

        public void LoadScene()
        {
            SceneController sceneController = FindObjectOfType(typeof(SceneController)) as SceneController;
            // Does nothing when no SceneController exists.
            if (sceneController)
            {
                // The next-index option takes precedence over the configured level.
                if (loadSceneWithNextIndex)
                {
                    sceneController.LoadNextSceneId(delay);
                    return;
                }

                sceneController.LoadScene(sceneController.GetSceneByID(JSONHandler.instance.currentConfig.GameSettings.level), delay);
            }
        }
    }
}
