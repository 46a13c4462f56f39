/*
 * Persistent singleton that makes its scene changes through one coroutine: it fades the UI out,
 * loads the scene asynchronously in single mode and refreshes the UI. loadingScene lets only one
 * load run at a time. It is set when a load begins and cleared in the sceneLoaded handler, which
 * also re-runs controller setup and fades the UI in. Build indices are cast directly to Scenes, so
 * build order must match that enum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mibelia
{
    [RequireComponent(typeof(GameController))]
    public class SceneController : MonoBehaviour
    {
        public static SceneController instance = null;


        public bool loadingScene = false;

        public static int currentSceneIndex = 0;

        //Private references

        UIController uiController;

        /// <summary>
        /// Next-scene table by build index: MainMenu(0) to Map(1) to Level1(3) to Score(2) and back
        /// to MainMenu.
        /// </summary>
        private static Dictionary<int, int> nextScenesInt = new Dictionary<int, int>()
        {
            { 0, 1 },
            { 1, 3 },
            { 3, 2 },
            { 2, 0 }
        };

        private static Dictionary<Scenes, Scenes> nextScenes = new Dictionary<Scenes, Scenes>()
        {
            { Scenes.MainMenu, Scenes.Map },
            { Scenes.Map, Scenes.Level1 },
            { Scenes.Level1, Scenes.Score },
            { Scenes.Score, Scenes.MainMenu }
        };

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }
        }


        private void OnEnable()
        {
            SceneManager.sceneLoaded += OnLevelFinishedLoading;

            currentSceneIndex = SceneManager.GetActiveScene().buildIndex;
        }

        public ConfigurationJSON json;

        void Start()
        {
            // Without a UIController, uiController stays null and the fade and UI steps of scene
            // loading are skipped.
            if (UIController.instance)
            {
                uiController = UIController.instance;

                currentSceneIndex = SceneManager.GetActiveScene().buildIndex;

                uiController.DisableUI();
                uiController.EnableSceneUI((Scenes)currentSceneIndex);
            }
            else
            {
                Debug.LogError("No UI Controller instance found. Continuing without UI.");
            }

            json = JSONHandler.instance.currentConfig;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }

            if (json == null)
            {
                json = JSONHandler.instance.currentConfig;
            }


        }

        void OnDisable()
        {
            SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        }

        public bool paused = false;

        [Header("Debug buttons")]
        public bool reloadSceneNow;
        public bool loadNextScene;


        void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {

            // While paused, the handler returns before clearing loadingScene, so later load
            // requests are dropped and LoadAfterCurrentLoad keeps waiting.
            if (paused)
            {

                return;
            }

            Debug.LogWarning("new scene loaded! (" + scene.name + ")");

            // Clearing the flag here is what releases a waiting LoadAfterCurrentLoad and lets the
            // next load start.
            loadingScene = false;
            GameController.instance.RefreshControllers();

            currentSceneIndex = scene.buildIndex;

            if (uiController)
            {
                uiController.EnableSceneUI((Scenes)currentSceneIndex);
                uiController.Fade(true, true);
            }

            GenericPoseManager.instance.UserCalibrated = false;
        }

        //Helper functions to load scenes.

        public void LoadScene(Scene targetScene, float delay)
        {
            if(SaveController.instance != null)
            {
                SaveController.instance.SaveToDisk();
            }

            StartCoroutine(LoadYourAsyncScene(targetScene.buildIndex, delay));
        }

        public void LoadScene(Scenes targetScene, float delay)
        {
            if (SaveController.instance != null)
            {
                SaveController.instance.SaveToDisk();
            }

            StartCoroutine(LoadYourAsyncScene((int)targetScene, delay));
        }

        public void LoadNextScene(float delay)
        {
            if (SaveController.instance != null)
            {
                SaveController.instance.SaveToDisk();
            }

            // A build index missing from the table, such as 4, throws KeyNotFoundException.
            int nextScene = nextScenesInt[currentSceneIndex];

            // Falls back to 0 when the table names a scene outside the build, e.g. next index 3 in
            // a build of three scenes.
            if (nextScene >= SceneManager.sceneCountInBuildSettings)
                nextScene = 0;

            StartCoroutine(LoadYourAsyncScene(nextScene, delay));
        }

        public void LoadNextSceneId(float delay)
        {
            if (SaveController.instance != null)
            {
                SaveController.instance.SaveToDisk();
            }

            // Steps in plain build order and wraps: in a 4-scene build, index 3 gives 4, which
            // becomes 0.
            int nextScene = currentSceneIndex + 1;

            if (nextScene >= SceneManager.sceneCountInBuildSettings)
                nextScene = 0;

            StartCoroutine(LoadYourAsyncScene(nextScene, delay));
        }

        IEnumerator LoadYourAsyncScene(int targetScene, float delay)
        {
            // A request made while another load is running is dropped after one frame, not queued;
            // the caller's save has already happened.
            if (loadingScene)
            {
                yield return null;
                yield break;
            }

            loadingScene = true;

            if (delay > 0)
            {
                yield return new WaitForSecondsRealtime(delay);
            }

            if (uiController && uiController.uiFade)
            {
                uiController.Fade(false, false);
                // Waits half the fade duration before loading, e.g. 0.5 seconds for a 1-second
                // fade; the fade-in is started by the sceneLoaded handler.
                yield return new WaitForSecondsRealtime(uiController.uiFade.duration * 0.5f);
            }

            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(targetScene, LoadSceneMode.Single);

            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (uiController)
            {
                uiController.RefreshUi();
            }
        }

        public Scenes GetCurrentScene()
        {
            return (Scenes)currentSceneIndex;
        }

        public Scenes GetSceneByID(int id)
        {
            return (Scenes)id;
        }

        public int timesPlayed = 1;

        public void StartOver()
        {
            var achievements = FindObjectOfType<AchievementController>();

            uiController.ClearData();
            achievements.ClearData();

            // With loopGame set, the game always returns to build index 0 and the play count is
            // not used.
            if (JSONHandler.instance.loopGame == true)
            {
                LoadScene(GetSceneByID(0), 0);
                return;
            }

            // Read from the config file to determine if the user has completed the training or if they should load training again.

            if (timesPlayed <= json.TrainingParameters.duration / 60)
            {
                // With a duration of 180 the limit is 3: timesPlayed values 1, 2 and 3 each reload
                // the level and count up, and the fourth call moves on to the quit check.
                timesPlayed++;
                LoadScene(GetSceneByID(json.GameSettings.level), 0);
                return;
            }


            // Outside the editor a finished session quits the application; in the editor it falls
            // through and reloads the level.
            if (!Application.isEditor && !JSONHandler.instance.loopGame)
            {
                Application.Quit();
                return;
            }

            LoadScene(GetSceneByID(json.GameSettings.level), 0);


        }

        public void MenuToLevel(int targetScene, float delay)
        {
            // The second load waits until the first has finished, since only one load can run at a time.
            LoadScene(Scenes.MainMenu, 0);
            StartCoroutine(LoadAfterCurrentLoad(targetScene, delay));
        }

        private IEnumerator LoadAfterCurrentLoad(int targetScene, float delay)
        {
            // loadingScene is cleared by the sceneLoaded handler for the menu, so the level load
            // begins only after the menu has finished loading.
            yield return new WaitWhile(() => loadingScene);
            LoadScene(GetSceneByID(targetScene), delay);
        }

        public enum Scenes
        {
            MainMenu,
            Map,
            Score,
            Level1
        }
    }
}
