/*
 * Drives the start screen: when the static license flag is unset, Awake shows a login panel chosen
 * by screen orientation. In every case it hides the main menu and options and loads saved avatars.
 * StartGame and StartTraining set the static canLoadGame flag. UIWebcamSelection polls that flag
 * in its Update before it watches the pose client. StartGame then asks the webcam selection to
 * pick a camera and switches to the loading state through LoadingGame. The leaderboard and score
 * coroutines wait before touching the shared UIController's score canvas. The permission callbacks
 * end in CameraPermissionGranted, which launches the pose decoder and enables the scene loader.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using Mibelia;

namespace Mibelia
{
    public class UIStartMenu : MonoBehaviour
    {
        /// <summary>
        /// Static, so it keeps its value when this menu is reloaded; UIWebcamSelection.Update
        /// returns early until it is true.
        /// </summary>
        public static bool canLoadGame;
        /// <summary>
        /// Static; while it is false, Awake shows one of the license login panels.
        /// </summary>
        public static bool licenseChecked;
        public GameObject eula;
        public GameObject licenseLogin;
        public GameObject licenseLoginPortrait;
        public GameObject playerLogin;
        public GameObject mainMenu;
        public GameObject options;
        public GameObject profileWebView;
        public GameObject avatarSelection;
        public GameObject characterSelection;
        public GameObject quitGameOnFail;
        public GameObject languageSelection;
        public GameObject optionsButton;
        public GameObject loadingText;
        public GameObject loadingBackground;
        public GameObject mibevikLogo;
        public TextMeshProUGUI errorText;
        public SceneLoader sceneLoader;
        public PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Found by type in Awake; when it is null, StartGame skips camera selection and the
        /// loading state.
        /// </summary>
        UIWebcamSelection uiWebcamSelection;
        bool skipMenu;

        void Awake()
        {
            uiWebcamSelection = FindObjectOfType<UIWebcamSelection>();
            if (!licenseChecked)
            {
                eula.SetActive(false);
            }
            if (!licenseChecked)
            {
                // Screens wider than tall get licenseLogin; portrait and square screens get the
                // portrait variant. For example, 1920x1080 gives licenseLogin and 1080x1920 gives
                // licenseLoginPortrait.
                if (Screen.width > Screen.height)
                {
                    licenseLogin.SetActive(true);
                }
                else
                {
                    licenseLoginPortrait.SetActive(true);
                }
                mainMenu.SetActive(false);
                options.SetActive(false);
            }
            else
            {
                mainMenu.SetActive(false);
                options.SetActive(false);
            }
            // Runs on every Awake, whatever the license state, so saved avatars are ready for
            // character selection.
            characterSelection.GetComponent<UICharacterSelection>().readyPlayerMe.LoadSavedAvatars();
        }

        void Start()
        {
            // If more than one running process has this name, the error is shown and every direct
            // child of this menu is hidden so it takes no input; the rest of Start still runs.
            if (System.Diagnostics.Process.GetProcessesByName("Active").Length > 1)
            {
                UIController.instance.ShowError("Another instance of the game is already running. Exiting.");
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(false);
                }
            }
            // Clears any exercise list left by an earlier training run, so a plain StartGame does
            // not reuse it; StartTraining assigns a new list before it calls StartGame.
            MibevikData.Instance.exercises = null;
            Cursor.visible = true;
        }

        void Update()
        {

        }

        IEnumerator DelayedNoLicense()
        {
            // Real-time wait, so it still completes when timeScale is 0.
            yield return new WaitForSecondsRealtime(0.1f);
            StartGame();
        }

        public void RefreshPlayerData()
        {
            // The true argument includes inactive children, so this reaches the main menu while it
            // is hidden.
            GetComponentInChildren<UIMainMenu>(true).RefreshData();
        }

        public void OpenWebView(string url)
        {

        }

        public void LoadingGame()
        {
            licenseLogin.SetActive(false);
            licenseLoginPortrait.SetActive(false);
            // With a UIController present, the whole menu is disabled and the controller's logo
            // stands in as the loading screen; otherwise this menu's own loading text and
            // background are shown.
            if (UIController.instance)
            {
                gameObject.SetActive(false);
                UIController.instance.GetScoreCanvas().DisableCanvas();
                UIController.instance.uiLogo.SetActive(true);
            }
            else
            {
                loadingText.SetActive(true);
                loadingBackground.SetActive(true);
            }
        }

        public void StartGame()
        {
            // Stores the EULA acceptance in PlayerPrefs before any loading starts.
            PlayerPrefs.SetInt("MibevikEulaAccepted", 1);
            canLoadGame = true;
            // Camera selection and the loading state happen only when Awake found a
            // UIWebcamSelection.
            if (uiWebcamSelection)
            {
                uiWebcamSelection.SelectCamera();
                LoadingGame();
            }
            // Shown whenever it is assigned, regardless of which branch ran above.
            if (quitGameOnFail != null)
            {
                quitGameOnFail.SetActive(true);
            }
        }

        public void StartTraining(string program)
        {
            // Training mode, canLoadGame and heart loss are set before the switch, so they stay
            // set even when the program key is unknown and only a log line follows.
            MibevikData.Instance.trainingMode = true;
            canLoadGame = true;
            JSONHandler.instance.currentConfig.ProSettings.loseHearts = true;
            // Each known key assigns a fixed exercise list and a display name, then calls
            // StartGame.
            switch (program)
            {
                case "squatboxing":
                    MibevikData.Instance.exercises = new ExerciseCustom[]{
                        new ExerciseCustom("Squat", "E_SQUAT", 30),
                        new ExerciseCustom("Boxing", "E_BOXING", 0)
                        };
                    MibevikData.Instance.programString = "Squat and Boxing";
                    StartGame();
                    break;
                case "bendfly":
                    MibevikData.Instance.exercises = new ExerciseCustom[]{
                        new ExerciseCustom("Bend", "E_BEND", 30),
                        new ExerciseCustom("Fly", "E_FLY", 0)
                        };
                    MibevikData.Instance.programString = "Bend and Fly";
                    StartGame();
                    break;
                case "runjump":
                    MibevikData.Instance.exercises = new ExerciseCustom[]{
                        new ExerciseCustom("Run and Walk", "E_WALK_RUN", 0),
                        new ExerciseCustom("Hand raise", "E_HAND_RAISE", 25),
                        new ExerciseCustom("Jump", "E_JUMP", 20)
                        };
                    MibevikData.Instance.programString = "Run and Jump";
                    StartGame();
                    break;
                default:
                    Debug.Log("No training program for: " + program);
                    break;
            }
        }

        public void ShowLeaderboard()
        {
            // Without a UIController there is no score canvas for the coroutine to use.
            if (UIController.instance == null)
            {
                return;
            }
            StartCoroutine(AnimateLeaderboard());
        }

        IEnumerator AnimateLeaderboard()
        {
            // Waits one frame; UIController is checked again because it may be gone by then.
            yield return null;

            if (UIController.instance == null)
            {
                yield break;
            }

            UIScoreCanvas scoreCanvas = UIController.instance.GetScoreCanvas();
            // Shows the score canvas stripped of its backgrounds and close button, with the list
            // aligned left, so it acts as a leaderboard panel on the menu.
            scoreCanvas.EnableCanvas();
            scoreCanvas.HideBackground();
            scoreCanvas.HideAnimatedBackground();
            scoreCanvas.HideCloseButton();
            scoreCanvas.AlignScoreListToLeft();
            mibevikLogo?.SetActive(false);
        }

        public void LoadScores()
        {
            // LoadScoresDelayed reads the score canvas before its first wait, so a UIController
            // must exist when it starts.
            if (UIController.instance == null)
            {
                return;
            }
            StartCoroutine(LoadScoresDelayed(0.2f));
        }

        IEnumerator LoadScoresDelayed(float delay)
        {
            UIScoreListGeneric scoreGeneric = UIController.instance.GetScoreCanvas().scoreList;
            yield return new WaitForSecondsRealtime(delay);
            if (scoreGeneric)
            {
                // With no network instance or no connection, the coroutine ends without doing
                // anything.
                if (Network.instance != null && Network.IsConnected)
                {
                    Debug.LogError("UIStartMenu scores not implemented.");
                }
                else
                {
                    yield break;
                }
            }
        }

        IEnumerator QuitDelayed(float delay)
        {
            // Real-time wait, so the quit still happens while timeScale is 0.
            yield return new WaitForSecondsRealtime(delay);
            Application.Quit();
        }

        /// <summary>
        /// Both denial callbacks route back to RequestCameraPermission; the grant callback goes to
        /// CameraPermissionGranted.
        /// </summary>
        void PermissionCallbacks_PermissionDeniedAndDontAskAgain(string permissionName)
        {
            RequestCameraPermission();
        }

        void PermissionCallbacks_PermissionGranted(string permissionName)
        {
            CameraPermissionGranted();
        }

        void PermissionCallbacks_PermissionDenied(string permissionName)
        {
            RequestCameraPermission();
        }

        IEnumerator RequestIOSCameraPermission()
        {
            // Yields until the user answers the webcam authorization prompt; a refusal starts the
            // same request again.
            yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
            if (Application.HasUserAuthorization(UserAuthorization.WebCam))
            {
                // Permission granted
                CameraPermissionGranted();
            }
            else
            {
                // Call the function again if necessary
                StartCoroutine(RequestIOSCameraPermission());
            }
        }

        void RequestCameraPermission()
        {
        }

        void CameraPermissionGranted()
        {
            // Both references are looked up lazily; the true argument includes inactive objects.
            if (sceneLoader == null)
            {
                sceneLoader = FindObjectOfType<SceneLoader>(true);
            }
            if (poseNet == null)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>(true);
            }
            // The decoder is launched before the scene loader is enabled.
            poseNet.LaunchPoseNet(-1);
            sceneLoader.enabled = true;
        }
    }
}
