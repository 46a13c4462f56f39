/*
 * Keeps one persistent UI controller that switches the game's UI panels on and off for each scene
 * and screen, runs the timed transitions between the score screen and the game screen, and
 * forwards notifications, errors and the pain scale to their child components. Awake sets the
 * static instance and loads the ad content from the streaming assets folder, and Start then finds
 * the fade component and fades the UI in. Most public methods check enableUI and whether the
 * target object exists before changing it. The two fade coroutines are started through
 * FadeToScoreScreen and FadeToGameScreen, and both wait screenTransitionDuration in real time
 * before they swap panels. The ad loaders fill three public lists that are replaced on every call
 * to LoadAdContents.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Mibelia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia {

    /// <summary>
    /// Main UI controller
    /// </summary>
    public class UIController : MonoBehaviour {
        /// <summary>
        /// Set by the first instance to reach Awake; later copies destroy themselves, so other code
        /// can reach the UI through this field.
        /// </summary>
        public static UIController instance;
        /// <summary>
        /// When false, most EnableUi methods do nothing. The minigame loading and minigame score
        /// toggles ignore this flag.
        /// </summary>
        public bool enableUI = true;

        /// <summary>
        /// When true, the idle screen and the minigame canvas are instantiated from prefabs and
        /// destroyed rather than toggled, and the minigame loading and score toggles do nothing.
        /// </summary>
        public bool destroyInactiveElements = false;
        public GameObject idleScreenPrefab;
        public GameObject minigameOverlayPrefab;
        public GameObject UICameraPrefab;
        public bool blankIdle;
        public GameObject uiGameplay;
        public GameObject uiScoreScreen;
        public GameObject uiWalkGame;
        public GameObject uiGameOver;
        public GameObject uiLogo;
        public GameObject uiCampaign; //campaign UI for exercise selection
        public GameObject uiProgramSelection; //program selection UI
        public UIOverlays uiOverlays;
        public GameObject uiInteraction;
        public UIFade uiFade;
        public UIScreenTransition uiScreenTransition;
        public GameObject uiInstructionBubble; // specific bubbles with own display and disappear conditions, but bubbles share the same UI element
        public GameObject uiPromotionBubble;
        public GameObject uiIdleScreen;
        public GameObject uiPlayArea;
        public GameObject uiKinectPlayArea;
        public GameObject uiBackground; // Background of the game screen, not the idle screen, made inactive to show the webcam background.
        public GameObject uiPauseMenu;
        public GameObject uiErrorPopup;
        public UIPainScale uiPainScale;
        public GameObject uiMinigameLoading;
        public GameObject uiMinigameScore;
        public TextMeshProUGUI uiMinigameScoreText;
        public GameObject uiMinigameCanvas; // The canvas where all the minigame UI is placed, can be disabled during normal training
        public UIScoreCanvas uiScoreCanvas; // The canvas where the score screen is
        public AchievementController achievementController;
        public GameObject uiTrail1;
        public GameObject uiTrail2;

        private UINotifications uiNotifications;

        /// <summary>
        /// Both fade coroutines wait this long in unscaled time before swapping panels, so it
        /// should match the length of the transition animation.
        /// </summary>
        public readonly float screenTransitionDuration = 0.4f; // The time for shrinking transition that slides between idle and game
        /// <summary>
        /// Starts true and is replaced in Start only when JSONHandler and its current config both
        /// exist.
        /// </summary>
        private bool laptopMode = true;

        /// <summary>
        /// Set while LoadGameScreenFade runs, so FadeToGameScreen cannot start a second copy that
        /// would reset the player twice.
        /// </summary>
        private bool fadingToGameScreen = false;

        public UICanvasParticles canvasParticles;

        //loaded custom ad contents
        public System.Collections.Generic.List<AdContent> loadedAds;

        /// <summary>
        /// Built from the special1 to special7 folders by LoadAdContents and replaced on each call.
        /// </summary>
        public System.Collections.Generic.List<AdContent> loadedSpecialAds;

        /// <summary>
        /// Holds only ads whose referenced image or video file was found on disk.
        /// </summary>
        public System.Collections.Generic.List<FullScreenAd> loadedFullScreenAds;

        /// <summary>
        /// Keeps a single controller across scene loads. The first instance persists itself, its
        /// parent and any UI camera it creates. A later duplicate destroys its whole parent
        /// hierarchy, or itself when it has no parent, and returns before ad loading runs.
        /// </summary>
        private void Awake() {
            //persist globally
            if (instance == null) {
                instance = this;
                DontDestroyOnLoad(gameObject);

                // A screen space camera canvas with no camera assigned is given a new persistent
                // camera from UICameraPrefab, so the canvas still has a camera after a scene
                // change.
                var canvas = GetComponent<Canvas>();
                if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null) {
                    var uiCamera = Instantiate(UICameraPrefab);
                    DontDestroyOnLoad(uiCamera);
                    GetComponent<Canvas>().worldCamera = uiCamera.GetComponent<Camera>();
                }

                // The parent also persists, because the other canvases that GetMinigameCanvas and
                // GetScoreCanvas search live under it.
                if (transform.parent != null)
                    DontDestroyOnLoad(transform.parent.gameObject);
            }
            else if (instance != this) {
                if (transform.parent != null)
                    Destroy(transform.parent.gameObject);
                else
                    Destroy(gameObject);
                return;
            }

            // Runs for the surviving instance and also when instance is already this, for example
            // on a second Awake call.
            canvasParticles = FindObjectOfType<UICanvasParticles>();

            LoadAdContents();
        }

        // Start is called before the first frame update
        private void Start() {
            // Falls back to a scene search when no fade component was assigned in the inspector;
            // without one, the intro fade is skipped.
            if (uiFade == null) {
                uiFade = FindObjectOfType(typeof(UIFade)) as UIFade;
            }

            if (uiFade) {
                EnableUiFade(true);
                Fade(true);
            }

            // The search includes inactive children, so notifications work even when their object
            // starts disabled. Every notification method returns early while this is null.
            uiNotifications = GetComponentInChildren<UINotifications>(true);

            if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null)
                laptopMode = JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode;
        }

        // Update is called once per frame
        private void Update() {
        }

        /// <summary>
        /// The body is empty, so calls from DisableUI and EnableSceneUI have no effect.
        /// </summary>
        private void EnableUiMainMenu(bool enable) {
            if (enableUI) {
            }
        }

        private void EnableUiMap(bool enable) {
            if (enableUI) {
            }
        }

        // Open gameplay UI
        public void EnableUiGameplay(bool enable) {
            // The active PlayerController's game type decides which panel follows the enable flag.
            // For Spline, Walk and Paddle, uiGameplay follows it, and in every branch uiWalkGame
            // is set inactive. With no PlayerController or another game type, both panels are
            // turned off even when enable is true.
            if (enableUI) {
                var playerController = FindObjectOfType<PlayerController>();

                var enableSplineUI = false;
                var enableWalkUI = false;

                if (playerController && playerController.game == Game.Spline) {
                    enableWalkUI = false;
                    enableSplineUI = enable;
                }
                else if (playerController && playerController.game == Game.Walk) {
                    enableWalkUI = false;
                    enableSplineUI = enable;
                }
                else if (playerController && playerController.game == Game.Paddle) {
                    enableSplineUI = enable;
                }

                if (uiGameplay) {
                    uiGameplay.SetActive(enableSplineUI);
                }

                if (uiWalkGame) {
                    uiWalkGame.SetActive(enableWalkUI);
                }
            }
        }

        // Open score screen UI
        public void EnableUiScoreScreen(bool enable) {
            if (enableUI && uiScoreScreen) {
                uiScoreScreen.SetActive(enable);
            }
        }

        // Open idle screen UI
        public void EnableUiIdleScreen(bool enable) {
            // With destroyInactiveElements, each enable makes a new instance of idleScreenPrefab
            // under this transform and each disable destroys the current one. Otherwise the
            // existing object is only toggled.
            if (enableUI) {
                if (destroyInactiveElements) {
                    if (enable) {
                        uiIdleScreen = Instantiate(idleScreenPrefab, transform);
                    }
                    else {
                        if (uiIdleScreen) {
                            Destroy(uiIdleScreen);
                        }
                    }
                }
                else {
                    if (uiIdleScreen) {
                        uiIdleScreen.gameObject.SetActive(enable);
                    }
                }
            }
        }

        // Open overlays (instruction, promotion etc) UI
        private void EnableUiOverlays(bool enable) {
            if (enableUI && uiOverlays) {
                uiOverlays.gameObject.SetActive(enable);
            }
        }

        // Open cursor manager UI
        public void EnableUiCursor(bool enable) {
            if (enableUI && uiInteraction) {
                uiInteraction.gameObject.SetActive(enable);
            }
        }

        // Open minigame loading screen
        public void EnableUiMinigameLoading(bool enable) {
            // Toggles only when elements are kept in the hierarchy. It does not check for null, so
            // uiMinigameLoading must be assigned in that mode.
            if (!destroyInactiveElements) {
                uiMinigameLoading.SetActive(enable);
            }
        }

        // Open minigame score screen
        public void EnableUiMinigameScore(bool enable) {
            if (!destroyInactiveElements) {
                uiMinigameScore.SetActive(enable);
            }
        }

        // Open fade control (intro, shrink) UI
        private void EnableUiFade(bool enable) {
            if (enableUI && uiFade) {
                uiFade.gameObject.SetActive(enable);
            }
        }

        // Open screen transition (scale) UI
        private void EnableUiScreenTransition(bool enable) {
            if (enableUI && uiScreenTransition) {
                uiScreenTransition.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// Passes the quest to the campaign UI, found among children including inactive ones.
        /// Nothing happens when no UICampaign exists.
        /// </summary>
        public void SetQuestInfo(Quest quest) {
            var uiCampaignController = GetComponentInChildren<UICampaign>(true);
            if (uiCampaignController) {
                uiCampaignController.currentQuest = quest;
            }
        }

        /// <summary>
        /// Looks up the play area objects by name the first time they are needed. It then
        /// deactivates and reactivates them, so their enable logic runs again even if they were
        /// already active. A false argument changes nothing.
        /// </summary>
        public void ShowPlayArea(bool visible) {
            if (visible) {
                if (!uiPlayArea) {
                    uiPlayArea = GameObject.Find("PlayAreaIndicatorObjects");
                    uiKinectPlayArea = GameObject.Find("PlayAreaSprites");
                }

                if (!uiPlayArea) {
                    return;
                }

                uiPlayArea.SetActive(!visible);
                uiKinectPlayArea.SetActive(!visible);
                uiPlayArea.SetActive(visible);
                uiKinectPlayArea.SetActive(visible);
            }
        }
        /// <summary>
        /// Returns all cursor controllers currently active in the UI
        /// </summary>
        public GenericCursor[] GetCursors() {
            // Returns null rather than an empty array when there is no interaction object, so
            // callers must check for both.
            if (!uiInteraction) {
                return null;
            }

            return uiInteraction.GetComponentsInChildren<GenericCursor>(true);
        }

        /// <summary>
        /// Call to fade to score screen
        /// </summary>
        public void FadeToScoreScreen() {
            StartCoroutine(LoadScoreScreenFade());
        }

        /// <summary>
        /// Call to fade to game screen
        /// </summary>
        public void FadeToGameScreen(bool showIdle = true) {
            // A request made while a game screen fade is running is ignored, including its
            // showIdle value.
            if (!fadingToGameScreen) {
                StartCoroutine(LoadGameScreenFade(showIdle));
            }
        }

        /// <summary>
        /// Disable all UI
        /// </summary>
        public void DisableUI() {
            // Leaves the idle screen, the fade and the minigame panels as they are.
            EnableUiMainMenu(false);
            EnableUiMap(false);
            EnableUiGameplay(false);
            EnableUiScoreScreen(false);
            EnableUiOverlays(false);
            EnableUiCursor(false);
        }

        /// <summary>
        /// Casts the scene controller's current index to the Scenes enum, so the build index order
        /// must match that enum for the right case to be chosen.
        /// </summary>
        public void RefreshUi() {
            DisableUI();
            EnableSceneUI((SceneController.Scenes)SceneController.currentSceneIndex);
        }

        /// <summary>
        /// Resets the countdown to its full duration and marks it not done, so
        /// IsOverlayBlockingMovement reports blocking again until the countdown runs down.
        /// </summary>
        public void ClearData() {
            if (uiOverlays && uiOverlays.uiCountdown) {
                uiOverlays.uiCountdown.countdownDone = false;
                uiOverlays.uiCountdown.countdownLeft = uiOverlays.uiCountdown.countdownDuration;
            }
        }

        /// <summary>
        /// Set the active UIs based on the scene
        /// </summary>
        public void EnableSceneUI(SceneController.Scenes currentScene) {
            // The fade is turned on for every scene. The switch then sets the other panels, and in
            // every case overlays and the cursor end up off.
            EnableUiFade(true);

            switch (currentScene) {
            case SceneController.Scenes.MainMenu:
                EnableUiMainMenu(true);
                EnableUiMap(false);
                EnableUiIdleScreen(false);
                EnableUiGameplay(false);
                EnableUiScoreScreen(false);
                EnableUiOverlays(false);
                EnableUiCursor(false);
                break;
            case SceneController.Scenes.Map:
                EnableUiMainMenu(false);
                EnableUiMap(true);
                EnableUiIdleScreen(false);
                EnableUiGameplay(false);
                EnableUiScoreScreen(false);
                EnableUiOverlays(false);
                EnableUiCursor(false);
                break;
            case SceneController.Scenes.Score:
                EnableUiMainMenu(false);
                EnableUiMap(false);
                EnableUiIdleScreen(false);
                EnableUiGameplay(false);
                EnableUiScoreScreen(true);
                EnableUiOverlays(false);
                EnableUiCursor(false);
                break;

            // Any scene other than MainMenu, Map or Score counts as a game scene: the idle screen
            // and the gameplay UI are shown together.
            default:
                EnableUiMainMenu(false);
                EnableUiMap(false);
                EnableUiIdleScreen(true);
                EnableUiGameplay(true);
                EnableUiScoreScreen(false);
                EnableUiOverlays(false);
                EnableUiCursor(false);
                break;
            }
        }

        /// <summary>
        /// Call to fade ui (in or out).
        /// </summary>
        /// <param name="fadeIn"></param>
        public void Fade(bool fadeIn) {
            if (uiFade) {
                EnableUiFade(true);
                uiFade.StartToFade(fadeIn);
            }
        }

        /// <summary>
        /// Same as the single-argument overload, but passes force on to the fade component.
        /// </summary>
        public void Fade(bool fadeIn, bool force) {
            if (uiFade) {
                EnableUiFade(true);
                uiFade.StartToFade(fadeIn, force);
            }
        }
        /// <summary>
        /// Only activating the transition object is needed here; the transition is expected to play
        /// from its own enable logic.
        /// </summary>
        public void TransitionFade() {
            EnableUiScreenTransition(true);
        }

        /// <summary>
        /// Shows a game over screen with the given message
        /// </summary>
        public void GameOver(string message) {
            // Hides gameplay first so the game over panel is not shown on top of it. uiGameplay
            // and uiGameOver must both be assigned.
            uiGameplay.SetActive(false);

            // A null or empty message falls back to the localized text for the GAMEOVER_WIN key.
            if (message == null || message.Length == 0)
                message = LocalizationManager.instance.GetText("GAMEOVER_WIN");

            uiGameOver.GetComponent<UIGameOver>().text.text = message;
            uiGameOver.SetActive(true);
        }

        public void EnableVideoOverlay(bool enable) {
            // Only hides panels. Passing false restores nothing, so callers must bring back the UI
            // themselves, for example through RefreshUi.
            if (enableUI) {
                if (enable) {
                    //disable all UI
                    EnableUiMap(false);
                    EnableUiGameplay(false);
                    EnableUiScoreScreen(false);
                    EnableUiOverlays(false);
                    EnableUiCursor(false);
                    EnableUiMainMenu(false);
                }
            }
        }

        /// <summary>
        /// Forwards to the child notification component. A duration of zero or less drops the
        /// notification without showing it.
        /// </summary>
        public void NotifyInstantly(string text, bool persistent = false, AudioClip clip = null, System.Action onStartAction = null, System.Action onEndAction = null, float duration = 2) {
            if (!uiNotifications)
                return;

            if (duration <= 0)
                return;

            uiNotifications.NotifyInstantly(text, persistent, clip, onStartAction, onEndAction, duration);
        }

        public void Notify(string text, float duration, bool persistent = false, AudioClip clip = null, System.Action onStartAction = null, System.Action onEndAction = null, bool skipIfAlreadyNotifying = false) {
            if (!uiNotifications)
                return;

            // With skipIfAlreadyNotifying, the text is dropped if anything is queued or on screen.
            // Otherwise it goes to the child component's queue.
            if (duration <= 0 || (skipIfAlreadyNotifying && (uiNotifications.GetQueueLength() > 0 || uiNotifications.IsVisible())))
                return;

            uiNotifications.Notify(text, persistent, clip, onStartAction, onEndAction, duration);
        }

        public void EndNotification() {
            if (!uiNotifications)
                return;

            uiNotifications.EndNotification();
        }

        /// <summary>
        /// Older path that writes directly to the notification bubble inside the gameplay UI
        /// instead of going through the notification queue.
        /// </summary>
        [System.Obsolete("Use the Notify method with duration parameter in multispline mode.")]
        // Set notification text
        public void Notify(string text, bool persistent = false, AudioClip clip = null) {
            var notification = GetCurrentNotificationBubble();

            if (notification)
                notification.Notify(text, persistent, clip);
        }

        // Close notification
        public void CloseNotification() {
            var notification = GetCurrentNotificationBubble();

            if (notification)
                notification.Disappear();
        }

        /// <summary>
        /// Stops both notification systems, the queued component and the gameplay bubble, so
        /// neither keeps showing text.
        /// </summary>
        public void StopNotifications() {
            if (uiNotifications)
                uiNotifications.StopNotifications();

            var notification = GetCurrentNotificationBubble();

            if (notification)
                notification.StopNotifications();
        }

        // Get UI element for notification bubble
        public UINotificationBubble GetCurrentNotificationBubble() {
            // The player controller found here is not used. The bubble comes from the gameplay
            // UI's children, including inactive ones, so uiGameplay must be assigned.
            var playerController = FindObjectOfType<PlayerController>();
            return uiGameplay.GetComponentInChildren<UINotificationBubble>(true);
        }

        public void ShowError(string text) {
            if (!uiErrorPopup) {
                return;
            }

            // The popup needs a direct child named Message with a TextMeshProUGUI component, or
            // this line throws.
            uiErrorPopup.transform.Find("Message").GetComponent<TextMeshProUGUI>().text = text;

            uiErrorPopup.SetActive(true);
        }

        public void CloseError() {
            if (uiErrorPopup) {
                uiErrorPopup.SetActive(false);
            }
        }

        /// <summary>
        /// Starts the selection before activating the object and returns the component, so callers
        /// such as LoadScoreScreenFade can poll selectedPainLevel. It returns null when no pain
        /// scale is assigned.
        /// </summary>
        public UIPainScale ShowPainScale() {
            var uiPainScale = this.uiPainScale;

            if (uiPainScale == null) {
                return null;
            }

            uiPainScale.StartPainSelection();

            uiPainScale.gameObject.SetActive(true);

            return uiPainScale;
        }

        /// <summary>
        /// Movement counts as blocked while the countdown has time left. Missing countdown
        /// references are found again under the singleton, including inactive children, before the
        /// check.
        /// </summary>
        public bool IsOverlayBlockingMovement() {
            if (!uiOverlays) {
                return false;
            }

            //assign new references as necessary

            if (!uiOverlays.countdown) {
                // Find only searches direct children of the singleton's transform, so the object
                // named Countdown must sit directly under it.
                uiOverlays.countdown = instance.transform.Find("Countdown").gameObject;
            }

            if (!uiOverlays.uiCountdown) {
                uiOverlays.uiCountdown = instance.GetComponentInChildren<UICountdown>(true);
            }

            return uiOverlays.uiCountdown.countdownLeft > 0;
        }

        /// <summary>
        /// Gets the minigame canvas lazily. In destroy mode it is made from minigameOverlayPrefab;
        /// otherwise it is searched for among the parent's children, including inactive ones. The
        /// object is then cached in uiMinigameCanvas.
        /// </summary>
        public UIMinigameCanvas GetMinigameCanvas() {
            if (!uiMinigameCanvas) {
                if (destroyInactiveElements) {
                    uiMinigameCanvas = Instantiate(minigameOverlayPrefab, transform);
                }
                else {
                    // Needs a parent transform and an existing UIMinigameCanvas under it;
                    // otherwise this line throws.
                    uiMinigameCanvas = transform.parent.GetComponentInChildren<UIMinigameCanvas>(true).gameObject;
                }
            }

            var minigameCanvas = uiMinigameCanvas.GetComponent<UIMinigameCanvas>();

            if (minigameCanvas) {
                return minigameCanvas;
            }

            return null;
        }

        /// <summary>
        /// Searches the parent hierarchy only when nothing is cached. The null-conditional leaves
        /// the result null when there is no parent.
        /// </summary>
        public UIScoreCanvas GetScoreCanvas() {
            if (!uiScoreCanvas) {
                uiScoreCanvas = transform.parent?.GetComponentInChildren<UIScoreCanvas>(true);
            }

            if (uiScoreCanvas) {
                return uiScoreCanvas;
            }

            return null;
        }

        /// <summary>
        /// Scans folders numbered 1 to 7 for three kinds of ad content and replaces all three
        /// lists. A folder counts only if it exists and holds at least one entry; gaps are skipped,
        /// so ad2 alone still loads as the first list entry.
        /// </summary>
        public void LoadAdContents() {
            var adContents = new System.Collections.Generic.List<AdContent>();

            for (int i = 1; i < 8; i++) {
                // The folder must contain at least one file or subfolder, so an empty ad folder
                // adds nothing to the list.
                if (Directory.Exists(Application.streamingAssetsPath + "/ad" + i + "/") && Directory.EnumerateFileSystemEntries(Application.streamingAssetsPath + "/ad" + i + "/").Any()) {
                    var ad = new AdContent();

                    Texture2D texture = null;

                    // A JPG logo wins over a PNG when both exist.
                    if (File.Exists(Application.streamingAssetsPath + "/ad" + i + "/logo.jpg")) {
                        byte[] imageBytes = File.ReadAllBytes(Application.streamingAssetsPath + "/ad" + i + "/logo.jpg");
                        // The 2x2 size is only a starting size; LoadImage replaces it with the
                        // decoded image's size.
                        texture = new Texture2D(2, 2);
                        texture.LoadImage(imageBytes);
                        ad.logo = texture;
                        var rect = new Rect(0, 0, texture.width, texture.height);
                        // The pivot is the center, at 100 pixels per unit, so the sprite keeps the
                        // image's pixel size.
                        ad.logoSprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
                    }
                    else if (File.Exists(Application.streamingAssetsPath + "/ad" + i + "/logo.png")) {
                        byte[] imageBytes = File.ReadAllBytes(Application.streamingAssetsPath + "/ad" + i + "/logo.png");
                        texture = new Texture2D(2, 2);
                        texture.LoadImage(imageBytes);
                        ad.logo = texture;
                        var rect = new Rect(0, 0, texture.width, texture.height);
                        ad.logoSprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
                    }
                    else {
                        Debug.Log("No logo image found in ad folder: " + i);
                    }

                    // Missing title or body files leave those fields null, and the ad is still
                    // added.
                    if (File.Exists(Application.streamingAssetsPath + "/ad" + i + "/title.txt")) {
                        ad.title = File.ReadAllText(Application.streamingAssetsPath + "/ad" + i + "/title.txt");
                    }
                    if (File.Exists(Application.streamingAssetsPath + "/ad" + i + "/body.txt")) {
                        ad.body = File.ReadAllText(Application.streamingAssetsPath + "/ad" + i + "/body.txt");
                    }

                    if (File.Exists(Application.streamingAssetsPath + "/ad" + i + "/duration.txt")) {
                        string durationText = File.ReadAllText(Application.streamingAssetsPath + "/ad" + i + "/duration.txt");
                        float duration = 10;

                        // The duration falls back to 10 when the file is missing, cannot be
                        // parsed, or is out of range. For example, "7.5" gives 7.5 and "20" gives
                        // 10.
                        if (float.TryParse(durationText, out duration)) {
                            // Only values above zero and up to 15 are kept. For example, 15 is
                            // kept while 0 and 16 both become 10.
                            if (duration <= 0 || duration > 15)
                                duration = 10;

                            ad.duration = duration;
                        }
                        else
                            ad.duration = 10;
                    }
                    else {
                        ad.duration = 10;
                    }

                    adContents.Add(ad);
                }
            }

            loadedAds = adContents;

            //search specialXX directories

            var specialAdContents = new System.Collections.Generic.List<AdContent>();

            // Loads the special folders the same way as the normal ads. A folder without a logo
            // gets no message in the log.
            for (int i = 1; i < 8; i++) {
                if (Directory.Exists(Application.streamingAssetsPath + "/special" + i + "/") && Directory.EnumerateFileSystemEntries(Application.streamingAssetsPath + "/special" + i + "/").Any()) {
                    var ad = new AdContent();

                    Texture2D texture = null;

                    if (File.Exists(Application.streamingAssetsPath + "/special" + i + "/logo.jpg")) {
                        byte[] imageBytes = File.ReadAllBytes(Application.streamingAssetsPath + "/special" + i + "/logo.jpg");
                        texture = new Texture2D(2, 2);
                        texture.LoadImage(imageBytes);
                        ad.logo = texture;
                        var rect = new Rect(0, 0, texture.width, texture.height);
                        ad.logoSprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
                    }
                    else if (File.Exists(Application.streamingAssetsPath + "/special" + i + "/logo.png")) {
                        byte[] imageBytes = File.ReadAllBytes(Application.streamingAssetsPath + "/special" + i + "/logo.png");
                        texture = new Texture2D(2, 2);
                        texture.LoadImage(imageBytes);
                        ad.logo = texture;
                        var rect = new Rect(0, 0, texture.width, texture.height);
                        ad.logoSprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
                    }

                    if (File.Exists(Application.streamingAssetsPath + "/special" + i + "/title.txt")) {
                        ad.title = File.ReadAllText(Application.streamingAssetsPath + "/special" + i + "/title.txt");
                    }
                    if (File.Exists(Application.streamingAssetsPath + "/special" + i + "/body.txt")) {
                        ad.body = File.ReadAllText(Application.streamingAssetsPath + "/special" + i + "/body.txt");
                    }

                    if (File.Exists(Application.streamingAssetsPath + "/special" + i + "/duration.txt")) {
                        string durationText = File.ReadAllText(Application.streamingAssetsPath + "/special" + i + "/duration.txt");
                        float duration = 10;

                        if (float.TryParse(durationText, out duration)) {
                            if (duration <= 0 || duration > 15)
                                duration = 10;

                            ad.duration = duration;
                        }
                        else
                            ad.duration = 10;
                    }
                    else {
                        ad.duration = 10;
                    }

                    specialAdContents.Add(ad);
                }
            }

            loadedSpecialAds = specialAdContents;

            //handle fullscreen ads

            loadedFullScreenAds = new System.Collections.Generic.List<FullScreenAd>();

            for (int i = 1; i < 8; i++) {
                // Each fullscreen folder must contain fullscreenad.json. Without it, the folder is
                // reported and skipped.
                if (Directory.Exists(Application.streamingAssetsPath + "/fullscreen" + i + "/") && Directory.EnumerateFileSystemEntries(Application.streamingAssetsPath + "/fullscreen" + i + "/").Any()) {
                    if (!File.Exists(Application.streamingAssetsPath + "/fullscreen" + i + "/fullscreenad.json")) {
                        Debug.LogError("No fullscreenad.json file found in fullscreen" + i);
                        continue;
                    }

                    // The JSON supplies the ad's fields, such as the file names, duration and time
                    // window. The image, sprite and video path are filled in below.
                    var adContent = JsonUtility.FromJson<FullScreenAd>(File.ReadAllText(Application.streamingAssetsPath + "/fullscreen" + i + "/fullscreenad.json"));

                    bool fileExists = false;

                    // If an image name is set, it wins and the video name is never checked. Only a
                    // missing or empty image name falls through to the video branch.
                    if (adContent.imageName != null && adContent.imageName.Length > 0) {
                        if (File.Exists(Application.streamingAssetsPath + "/fullscreen" + i + "/" + adContent.imageName)) {
                            Texture2D texture = null;

                            byte[] imageBytes = File.ReadAllBytes(Application.streamingAssetsPath + "/fullscreen" + i + "/" + adContent.imageName);
                            texture = new Texture2D(2, 2);
                            texture.LoadImage(imageBytes);
                            adContent.image = texture;
                            var rect = new Rect(0, 0, texture.width, texture.height);
                            adContent.imageSprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100);
                            fileExists = true;
                        }
                        else {
                            Debug.LogError("No file found: " + adContent.imageName);
                        }
                    }
                    else if (adContent.videoName != null && adContent.videoName.Length > 0) {
                        if (File.Exists(Application.streamingAssetsPath + "/fullscreen" + i + "/" + adContent.videoName)) {
                            // Only the full path is stored for video; the file is not read here.
                            adContent.videoPath = Application.streamingAssetsPath + "/fullscreen" + i + "/" + adContent.videoName;
                            fileExists = true;
                        }
                        else {
                            Debug.LogError("No file found: " + adContent.videoName);
                        }
                    }

                    // Ads whose named file is missing, or that name neither an image nor a video,
                    // are left out.
                    if (fileExists)
                        loadedFullScreenAds.Add(adContent);
                }
            }
        }

        /// <summary>
        /// Used to hide the game background, for example so a webcam image behind it can be seen.
        /// </summary>
        public void SetBackgroundActive(bool active) {
            if (uiBackground) {
                uiBackground.SetActive(active);
            }
        }

        /// <summary>
        /// Plays the transition and waits in unscaled time, so the wait also works while the game
        /// is paused. It then asks for the pain level if required, saves scores, and switches from
        /// gameplay to the score screen.
        /// </summary>
        IEnumerator LoadScoreScreenFade() {
            TransitionFade();

            yield return new WaitForSecondsRealtime(screenTransitionDuration);

            if (MibevikData.Instance.askPainAfter) {
                // Overlays are blocked while the pain scale is open and allowed again afterwards.
                // An IdleScreenController must exist in the scene.
                FindObjectOfType<IdleScreenController>().allowOverlays = false;

                var scale = ShowPainScale();

                if (scale != null) {
                    // Checks once per frame until the pain scale reports a level of zero or
                    // higher, so a negative value means nothing is selected yet.
                    while (scale.selectedPainLevel < 0)
                        yield return null;

                    MibevikData.Instance.painAfter = scale.selectedPainLevel;

                    Debug.Log("Pain after: " + MibevikData.Instance.painAfter);

                    MibevikData.Instance.AddResult("PainAfter", scale.selectedPainLevel);
                }
                else {
                    Debug.LogError("No pain scale found");
                }

                FindObjectOfType<IdleScreenController>().allowOverlays = true;
            }

            // Scores are saved only when exercises exist and this is not training mode. A
            // ScoreController must exist in that case.
            if (MibevikData.Instance.exercises != null && !MibevikData.Instance.trainingMode) {
                FindObjectOfType<ScoreController>().SaveScores("");
            }

            EnableUiGameplay(false);
            EnableUiScoreScreen(true);
        }

        /// <summary>
        /// Swaps the score screen back to gameplay after the transition and resets the player. The
        /// flag set at the start stops overlapping runs until the end of the method.
        /// </summary>
        IEnumerator LoadGameScreenFade(bool showIdle = true) {
            fadingToGameScreen = true;

            // Without the idle screen, the score screen's running coroutines are stopped before
            // the transition, because play resumes right away.
            if (!showIdle) {
                uiScoreScreen.GetComponent<UIScoreScreen>().StopAllCoroutines();
            }

            TransitionFade();

            // The player is looked up before the wait and must exist by the time ResetPlayer runs.
            var playerController = FindObjectOfType<PlayerController>();

            yield return new WaitForSecondsRealtime(screenTransitionDuration);

            EnableUiScoreScreen(false);
            EnableUiGameplay(true);
            if (uiGameplay) {
                // Clears the timer text left from the last round. A UITimer must exist under the
                // gameplay UI.
                uiGameplay.GetComponentInChildren<UITimer>(true).ClearText();
            }

            playerController.ResetPlayer(false, showIdle);

            if (!showIdle) {
                // When play resumes without the idle screen, music switches straight to the game
                // track. The null-conditional skips this when there is no AudioController.
                AudioController.instance?.ChangeMusicTo(Music.Game);
            }

            fadingToGameScreen = false;
        }
    }

    /// <summary>
    /// One small ad loaded from an ad or special folder. The logo texture and its sprite come from
    /// the same image, and duration is always set by LoadAdContents within 0 to 15.
    /// </summary>
    [System.Serializable]
    public class AdContent {
        /// <summary>
        /// Null when the folder has neither logo.jpg nor logo.png.
        /// </summary>
        public Texture2D logo;
        public Sprite logoSprite;
        public string title;
        public string body;
        public float duration;
    }

    /// <summary>
    /// Describes one fullscreen ad, read with JsonUtility from fullscreenad.json. LoadAdContents
    /// then fills either the image and sprite or the video path.
    /// </summary>
    [System.Serializable]
    public class FullScreenAd {
        public string videoName;
        /// <summary>
        /// Not read from the JSON in practice: LoadAdContents sets it to the full path when the
        /// video file exists.
        /// </summary>
        public string videoPath;
        public float duration = 10;
        public string imageName;
        /// <summary>
        /// Set only when imageName names an existing file. Otherwise it stays null.
        /// </summary>
        public Texture2D image;
        public Sprite imageSprite;
        /// <summary>
        /// These date and time fields and trackTime come straight from the JSON and are not read
        /// anywhere in this class.
        /// </summary>
        public int startYear;
        public int endYear;
        public int startMonth;
        public int endMonth;
        public int startDay;
        public int endDay;
        public int startHour;
        public int endHour;
        public int startMinute;
        public int endMinute;
        public bool trackTime;
    }
}
