/*
 * Boots the app from one persistent object. Awake keeps the first instance across scene loads,
 * hides the cursor, picks a JSON config and loads it through JSONHandler, reads the difficulty
 * levels and keeps the screen awake. Start then launches three coroutines. Each waits 0.01 s of
 * real time and then copies values out of JSONHandler.instance.currentConfig into the screen,
 * quality, audio, day-time and score settings. The config must be loaded in Awake before any
 * coroutine reads currentConfig. DayTimeController and AudioController are only touched when their
 * instances exist.
 */
using System.Diagnostics;
using UnityEngine;

namespace Mibelia
{
    public class CMDScript : MonoBehaviour
    {
        public static CMDScript instance;

        void Awake()
        {
            // A later duplicate destroys its whole GameObject and returns before any loading, so
            // only the first instance loads the config.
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
            Cursor.visible = false;

            // Load config if there is one

            //Load config for non-editor (mouse cursor off, config load)
            if (!Application.isEditor)
            {
                // In a build, every command-line argument whose text contains ".json" is passed to
                // LoadJson in argument order. A match anywhere in the text counts, so an argument
                // such as config.json.bak also matches.
                bool foundArg = false;
                foreach (System.Object arg in System.Environment.GetCommandLineArgs())
                {
                    if (arg.ToString().Contains(".json"))
                    {
                        JSONHandler.instance.LoadJson(arg.ToString());
                        foundArg = true;
                    }
                }

                // Without such an argument, the fallback is DefaultConfig.json relative to the
                // working directory. If that file is missing, the testpackage TextAsset bundled
                // under Resources is used.
                if (!foundArg)
                {
                    if (System.IO.File.Exists("DefaultConfig.json"))
                    {
                        JSONHandler.instance.LoadJson("DefaultConfig.json");
                    }
                    else
                    {
                        JSONHandler.instance.LoadJson(Resources.Load<TextAsset>("testpackage"));
                    }
                }
            }
            
            // The editor ignores command-line arguments and reads testpackage.json straight from
            // the project's Assets/Resources folder.
            if (Application.isEditor)
            {
                JSONHandler.instance.LoadJson(Application.dataPath + "/Resources/testpackage.json");
            }
            
            //Read difficulty list from achievement handler
            JSONHandler.instance.LoadDifficultyLevels();


            // This runs after whichever config branch ran. NeverSleep keeps the device from
            // dimming or sleeping the screen while the app is open.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

        }

        /// <summary>
        /// None of the three coroutines depends on another's result, and each reads currentConfig
        /// fresh when it resumes.
        /// </summary>
        void Start()
        {
            StartCoroutine(SetResolutionDelayed());
            StartCoroutine(SetMuteDelayed());
            StartCoroutine(SetScoreSettingsDelayed());
        }

        System.Collections.IEnumerator SetScoreSettingsDelayed()
        {
            // The short unscaled wait moves the config reads to a later frame, after this frame's
            // Start calls have run.
            yield return new WaitForSecondsRealtime(0.01f);

            // The QR code flag comes from NetworkSettings and the other three flags come from
            // AdditionalSettings.
            MibevikData.Instance.showQrReader = JSONHandler.instance.currentConfig.AdditionalSettings.showQrReader;
            MibevikData.Instance.qrReaderAfterGame = JSONHandler.instance.currentConfig.AdditionalSettings.readQrAfterGame;
            MibevikData.Instance.showScores = JSONHandler.instance.currentConfig.AdditionalSettings.showScores;
            MibevikData.Instance.showQrCode = JSONHandler.instance.currentConfig.NetworkSettings.showQrCode;
        }

        System.Collections.IEnumerator SetMuteDelayed()
        {
            yield return new WaitForSecondsRealtime(0.01f);

            // Unity's bool test is false for a missing or destroyed controller, so the mute
            // schedule is skipped rather than throwing.
            if (DayTimeController.instance)
            {
                DayTimeController.instance.SetMuteTimes(
                    JSONHandler.instance.currentConfig.AudioSettings.muteForNight,
                    JSONHandler.instance.currentConfig.AudioSettings.muteStartTime,
                    JSONHandler.instance.currentConfig.AudioSettings.muteEndTime,
                    JSONHandler.instance.currentConfig.AudioSettings.blankScreenWhenMuted);
            }

            if (AudioController.instance)
            {
                AudioController.instance.SetIdleMute(JSONHandler.instance.currentConfig.AudioSettings.muteIdle);
            }
        }

        System.Collections.IEnumerator SetResolutionDelayed()
        {
            yield return new WaitForSecondsRealtime(0.01f);

            int mode = JSONHandler.instance.currentConfig.GraphicsSettings.windowMode;

            // The -1 default means no mode has been saved.
            int lastMode = PlayerPrefs.GetInt("MibevikWindowMode", -1);
            // A window mode chosen in the options (UIOptions.Apply) wins over the config's.
            if (lastMode != -1) mode = lastMode;

            // The GPU name test is case-sensitive. Only names containing the exact text NVIDIA or
            // AMD count, and a match unlocks native resolution above 1920x1080 and quality level
            // 2.
            bool highQuality = false;

            string gpuName = SystemInfo.graphicsDeviceName;
            if (gpuName.IndexOf("NVIDIA") > -1 || gpuName.IndexOf("AMD") > -1)
            {
                highQuality = true;
            }

            if (JSONHandler.instance.currentConfig.GraphicsSettings.autoResolution)
            {
                // This screen mode ignores set resolution
                if (mode == 3)
                {
                    // Mode 3 is FullScreenMode.Windowed, and the window is sized to 90% of the
                    // desktop resolution. For example, 2560x1440 gives 2304x1296, and the int
                    // casts truncate any fraction.
                    Screen.SetResolution((int)(Screen.currentResolution.width * 0.9f), (int)(Screen.currentResolution.height * 0.9f), FullScreenMode.Windowed);
                }
                else if (Display.main.systemWidth > 1920 && Display.main.systemHeight > 1080 && !highQuality)
                {
                    // A display is capped only when it is larger than 1920x1080 in both dimensions
                    // and has no matched GPU name. A 3840x2160 screen on another GPU renders at
                    // 1920x1080, while a 2560x1080 screen keeps its native size.
                    UnityEngine.Debug.Log("Setting resolution to: " + 1920 + " x " + 1080);
                    Screen.SetResolution(1920, 1080, (FullScreenMode)mode);
                }
                else
                {
                    UnityEngine.Debug.Log("Setting resolution to: " + Display.main.systemWidth + " x " + Display.main.systemHeight);
                    Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, (FullScreenMode)mode);
                }
            }
            else
            {
                // With autoResolution off, the configured width and height are used exactly as
                // given with the chosen mode, including mode 3.
                int width = JSONHandler.instance.currentConfig.GraphicsSettings.width;
                int height = JSONHandler.instance.currentConfig.GraphicsSettings.height;

                Screen.SetResolution(width, height, (FullScreenMode)mode);
            }

            if (highQuality)
            {
                UnityEngine.Debug.Log("Good GPU detected, setting quality to high");
                // The number indexes the project's QualitySettings levels. The true argument also
                // applies expensive changes such as anti-aliasing at once.
                QualitySettings.SetQualityLevel(2, true);
            }
            else
            {
                UnityEngine.Debug.Log("Integrated GPU detected, setting quality to basic");
                QualitySettings.SetQualityLevel(1, true);
            }
        }
    }
}
