/*
 * Persistent bootstrap object that keeps a single instance across scene loads and attaches each
 * missing singleton controller to itself. The competition manager is the exception: it is spawned
 * from a Resources prefab. It also loads name days and keeps Windows awake on a timer.
 * SceneController calls RefreshControllers after every scene load, so each controller is added
 * only while its instance is still null. On shutdown the kept instance kills processes named
 * WebcamCapture.
 */
using System.Linq;
using UnityEngine;

namespace Mibelia
{
    public class GameController : MonoBehaviour
    {
        public static GameController instance;

        private void Awake()
        {
            RefreshControllers();
            // First call after 1 second, then every 180 seconds for the life of this object.
            InvokeRepeating(nameof(KeepAlive), 1, 180);

            // Match monitor refresh rate specifically for StarGlas because it misbehaves on 120hz monitors.
            QualitySettings.vSyncCount = 1;
        }

        public void RefreshControllers()
        {
            // A duplicate that arrives with a newly loaded scene destroys itself and returns
            // before touching any controllers.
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

            if (Logger.instance == null)
            {
                // Components added here live on this DontDestroyOnLoad object, so they survive
                // scene loads along with it.
                gameObject.AddComponent(typeof(Logger));
            }

            //Added SCENECONTROLLER

            if (SceneController.instance == null)
            {
                gameObject.AddComponent(typeof(SceneController));
            }

            if (SaveController.instance == null)
            {
                gameObject.AddComponent(typeof(SaveController));
            }

            //Added DAYTIMECONTROLLER

            if (DayTimeController.instance == null)
            {
                gameObject.AddComponent(typeof(DayTimeController));
            }

            //Added AUDIOCONTROLLER

            if (AudioController.instance == null)
            {
                gameObject.AddComponent(typeof(AudioController));
            }

            //Added LocalizationManager

            if (LocalizationManager.instance == null)
            {
                gameObject.AddComponent(typeof(LocalizationManager));
            }

            //Added JSONHandler

            if (JSONHandler.instance == null)
            {
                gameObject.AddComponent(typeof(JSONHandler));
            }

            //Added CMDScript

            if (CMDScript.instance == null)
            {
                gameObject.AddComponent(typeof(CMDScript));
            }

            //Added ScoreEngine

            if (ScoreEngine.instance == null)
            {
                gameObject.AddComponent(typeof(ScoreEngine));
            }

            if (CompetitionManager.instance == null)
            {
                // Unlike the others, this is a separate prefab instance placed at this object's
                // position rather than a component on it.
                Instantiate(Resources.Load("Prefabs/CompetitionManager") as GameObject, transform.position, transform.rotation);
                Debug.LogWarning("No Competition Manager found! Creating a new one from prefab.");
            }

            if (WeatherReader.instance == null)
            {
                gameObject.AddComponent(typeof(WeatherReader));
            }

            // Runs on every call, including the one after each scene load, not only the first.
            NameDays.LoadNameDays();
        }


        private void OnDestroy()
        {
            // Only the kept instance cleans up, so destroying a duplicate does not kill external
            // processes while the game keeps running.
            if (instance != this)
            {
                return;
            }

            var prs = System.Diagnostics.Process.GetProcesses().Where(pr => pr.ProcessName == "WebcamCapture");
            foreach (var pr in prs)
            {
                pr.Kill();
            }
        }

        public void KeepAlive()
        {
            SystemSettings.KeepAlive();
        }

        public void Quit()
        {
            Application.Quit();
        }
    }
}
