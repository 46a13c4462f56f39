/*
 * Runs the idle screen and the step-by-step hand-off into a game session. Start collects
 * references from the UIController singleton, shows the idle camera and queues idle music. Each
 * frame, Update reads GenericPoseManager. With no user it resets to idle visuals. Once a user has
 * been seen for 3 seconds, is calibrated and the right cursor is visible, it calls ChangeToGame,
 * which sets disableUpdate and starts ChangeToGameDelayed. That coroutine plays the transition and
 * then works through the QR reader, pain scale, difficulty and sitting questions, tutorial and
 * event logging before it starts the countdown. ChangeToIdle undoes this state and clears
 * disableUpdate so Update takes over again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ReadyPlayerMe;
using ReadyPlayerMe.Loader;
using PriteFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Mibelia
{
    public class IdleScreenController : MonoBehaviour
    {

        /// <summary>
        /// At most one of the two cameras is enabled at a time; Start replaces gameCamera with the
        /// camera on the scene's CameraController, whatever was assigned in the inspector.
        /// </summary>
        public Camera idleCamera;
        public Camera gameCamera;

        /// <summary>
        /// Start overwrites this with the UICountdown found under UIController, including inactive
        /// children; its countdownDone flag decides which branch Update takes once the user is
        /// calibrated.
        /// </summary>
        public UICountdown uiCountdown;
        /// <summary>
        /// Start looks this up as the "Countdown" child of UIController; activating it is the last
        /// visible step of both game transitions.
        /// </summary>
        public GameObject countdown;
        public GameObject particleParent;

        public Animator sleepFloatAnimator;
        public RobotController robotController;
        public ParticleSystem sleepParticles;
        public Image background;
        public Image scrollImage;

        public TextMeshProUGUI instructions;

        /// <summary>
        /// Update and ChangeToIdle toggle this glow between scale 1 with glowColorIdle and scale
        /// 1.5 with glowColorActive, and the game transition hides it.
        /// </summary>
        public GameObject Glow;
        public Color glowColorIdle;
        public Color glowColorActive;

        public Image guiCursorRight;
        public Image guiCursorLeft;
        public GenericCursor genericCursorRight;
        public GenericCursor genericCursorLeft;

        public CanvasGroup logoCanvasGroup;
        public Canvas cameraCanvas;

        public float backgroundChangeSpeed = 1f;

        /// <summary>
        /// True while no user is detected; Update uses it at the end of each frame to drive the
        /// sleep float animation and the particles.
        /// </summary>
        public bool idle = true;

        private UIWebcamQrReader uiWebcamQrReader;

        private PlayerController playerController;
        /// <summary>
        /// Start fills this from particleParent and includes inactive children.
        /// </summary>
        private ParticleEmitter[] particleEmitters;


        /// <summary>
        /// Start hashes the "Move" parameter once so Update can set it without a string lookup
        /// every frame.
        /// </summary>
        private int moveParameterId;
        /// <summary>
        /// Seconds a user has been continuously detected; any frame without a user sets it back to
        /// 0.
        /// </summary>
        private float timer = 0.0f;

        private float colorvalue = 0.0f;
        /// <summary>
        /// Update fetches this on first use; ChangeToGame and ChangeToGameDelayed use it without a
        /// null check, so they depend on Update having run with a user present or absent at least
        /// once.
        /// </summary>
        private UIIdleScreen uiIdleScreen;

        /// <summary>
        /// While true, Update only scrolls the background image; ChangeToGame and
        /// ChangeToGameInstant set it, and ChangeToIdle clears it.
        /// </summary>
        public bool disableUpdate = false;
        /// <summary>
        /// False during idle and the setup questions, true once the countdown is activated.
        /// </summary>
        public bool allowOverlays = false;

        /// <summary>
        /// Time.time of the last return to idle; the area info text stays hidden for 60 s after it,
        /// and because it starts at 0 it also stays hidden during the first 60 s of runtime.
        /// </summary>
        private float lastPlayed = 0f;
        /// <summary>
        /// Time.time of the robot's last wave, used to space waves at least 5 s apart.
        /// </summary>
        private float lastWave = 0f;

        /// <summary>
        /// ChangeToGameDelayed waits on this flag; ChangeToGame and StoreConfig set it to true.
        /// </summary>
        private bool configResponseReceived = false;

        /// <summary>
        /// Difficulty used in the previous session; the minigame list is filtered and shuffled
        /// again only when the new difficulty differs from it.
        /// </summary>
        private DifficultyData previousDifficulty;

        void Start()
        {
            moveParameterId = Animator.StringToHash("Move");
            // Registers this controller with the overlays and takes the logo's CanvasGroup, which
            // ChangeToGameDelayed later fades in.
            if (UIController.instance)
            {
                UIController.instance.EnableUiIdleScreen(true);
                UIController.instance.uiOverlays.SetIdleScreenController(this);
                logoCanvasGroup = UIController.instance.uiLogo.GetComponent<CanvasGroup>();
            }

            // When either cursor is unassigned, exactly two cursors are expected, and the first
            // one's rightHand flag decides which side each belongs to; returning on an error skips
            // the rest of Start.
            if (genericCursorLeft == null || genericCursorRight == null)
            {
                GenericCursor[] cursors = UIController.instance.GetCursors();
                if (cursors == null || cursors.Length != 2)
                {
                    Debug.LogError("IdleScreenController: Error retrieving cursors");
                    return;
                }
                if (cursors[0].rightHand)
                {
                    genericCursorRight = cursors[0];
                    guiCursorRight = genericCursorRight.cursor;
                    genericCursorLeft = cursors[1];
                    guiCursorLeft = genericCursorLeft.cursor;
                }
                else
                {
                    genericCursorRight = cursors[1];
                    guiCursorRight = genericCursorRight.cursor;
                    genericCursorLeft = cursors[0];
                    guiCursorLeft = genericCursorLeft.cursor;
                }
            }
            // The game camera is always taken from the CameraController, and the idle camera is
            // shown only when both cameras exist.
            gameCamera = FindObjectOfType<CameraController>().transform.GetComponent<Camera>();

            if (gameCamera && idleCamera)
            {
                gameCamera.enabled = false;
                idleCamera.enabled = true;
            }

            if (particleParent != null)
            {
                particleEmitters = particleParent.GetComponentsInChildren<ParticleEmitter>(true);
            }

            playerController = FindObjectOfType<PlayerController>();
            UIController.instance.uiOverlays.SetPlayerController(playerController);

            // Clearing countdownDone makes Update wait for playerController.readyForCountdown
            // before it starts a game.
            countdown = UIController.instance.transform.Find("Countdown").gameObject;
            uiCountdown = UIController.instance.GetComponentInChildren<UICountdown>(true);
            uiCountdown.countdownDone = false;
            UIController.instance.uiGameplay.SetActive(false);

            allowOverlays = false;

            // Idle music starts after a 2-second delay, not right away.
            StartCoroutine(StartIdleMusicDelayed());

            // Do init stuff
            if (scrollImage)
                scrollImage.transform.localPosition = new Vector3(3000, 0, 0);
        }


        /// <summary>
        /// Update is called once per frame.
        /// </summary>
        void Update()
        {

            // Scrolling runs before the disableUpdate check, so the image keeps moving during a
            // game. It moves 50 units per second to the left; when x drops below -3000 it jumps
            // forward 6080, for example from -3001 to 3079, which gives a cycle of about 121.6 s.
            if (scrollImage)
            {
                // move background image to the left
                scrollImage.transform.localPosition = new Vector3(scrollImage.transform.localPosition.x - 50f * Time.deltaTime, 0, 0);
                if (scrollImage.transform.localPosition.x < -3000)
                {
                    scrollImage.transform.localPosition += new Vector3(6080, 0, 0);
                }
            }

            if (disableUpdate)
                return;

            // Detect player
            if (GenericPoseManager.instance != null && GenericPoseManager.instance.UserDetected)
            {
                // Fetched once on demand and reused on every later frame.
                if (uiIdleScreen == null)
                {
                    uiIdleScreen = UIController.instance.uiIdleScreen.GetComponent<UIIdleScreen>();
                }

                // While the nightly blank screen is up, the frame ends here, so timer, visuals and
                // the game transition are all held.
                if (uiIdleScreen.nightlyBlank.activeSelf)
                {
                    return;
                }

                // A user must stay detected for 3 s in a row before anything below runs; at 60 fps
                // that is about 180 frames.
                timer += Time.deltaTime;

                if (timer < 3f)
                {
                    // Allow enough time for the avatar to appear in tracking space
                    return;
                }
                else
                {
                    if (timer > 1f)
                    {
                        UIController.instance.EnableUiCursor(true);
                    }
                }

                // With lastPlayed at 100, showAreaInfo is false at Time.time 130 and true from
                // just after 160.
                idle = false;
                bool showAreaInfo = lastPlayed + 60f < Time.time;
                uiIdleScreen.UserVisibleText(showAreaInfo);

                if (Glow)
                {
                    // Enlarge round glow
                    Glow.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    Glow.GetComponentInChildren<SpriteRenderer>(true).color = glowColorActive;
                }

                // Progress toward a game needs the right-hand cursor to be visible; the left
                // cursor is not checked.
                if (guiCursorRight.IsActive()) // if cursor is active
                {
                    // When calibrated: if the countdown is not done, nothing happens until
                    // readyForCountdown is true. Then doCountdown starts the game at once.
                    // Otherwise the countdown is marked done, and on the next frame the else
                    // branch below calls ChangeToGame.
                    if (GenericPoseManager.instance.UserCalibrated)
                    {
                        // User standing in correct position, end idle screen
                        if (!uiCountdown.countdownDone)
                        {
                            if (playerController.readyForCountdown)
                            {
                                if (playerController.doCountdown)
                                {
                                    ChangeToGame();
                                }
                                else
                                {
                                    // skip countdown if it doesn't exist
                                    // this can occur on a return visit
                                    uiCountdown.countdownLeft = 0f;
                                    uiCountdown.countdownDone = true;
                                }
                            }
                        }
                        else
                        {
                            ChangeToGame();
                        }
                    }
                    else
                    {
                        // Make robot wave every 5 sec if user is detected but not calibrated
                        if (Time.time - lastWave > 5f)
                        {
                            robotController?.RaiseArm();
                            lastWave = Time.time;
                        }
                    }

                }
            }
            else
            {

                // Gameplay UI is hidden on every frame without a user, not only on the first such
                // frame.
                UIController.instance.uiGameplay.SetActive(false);

                // No player detected
                timer = 0f;
                idle = true;

                if (uiIdleScreen == null)
                {
                    uiIdleScreen = UIController.instance.uiIdleScreen.GetComponent<UIIdleScreen>();
                }

                // A countdown that has already finished is left as it is; only one that is
                // unfinished is cancelled.
                if (!uiCountdown.countdownDone)
                {
                    uiCountdown.CancelCountdown();
                }
                uiIdleScreen.IdleText();

                if (Glow)
                {
                    // Show round glow
                    Glow.transform.localScale = Vector3.one;
                    Glow.GetComponentInChildren<SpriteRenderer>(true).color = glowColorIdle;
                }
            }

            // control the "sleep" float animation and particles
            if (idle)
            {
                // Play is called only when the particles are not emitting, so they are not
                // restarted every frame.
                if (sleepFloatAnimator)
                {
                    sleepFloatAnimator.SetBool(moveParameterId, true);
                }
                if (sleepParticles && !sleepParticles.isEmitting)
                {
                    sleepParticles.Play();
                }
            }
            else
            {
                // Stopping the float animation and the particles requires both to be assigned; if
                // only one is set, that one is left running.
                if (sleepFloatAnimator && sleepParticles)
                {
                    sleepFloatAnimator.SetBool(moveParameterId, false);
                    if (sleepParticles.isEmitting)
                    {
                        sleepParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the idle screen: restores the cameras and idle UI, resets the countdown, the
        /// glow and the robot scale, hides the trails and the two-cubes question, switches the
        /// music, and gives control back to Update.
        /// </summary>
        public void ChangeToIdle()
        {
            // Clearing calibration forces the user to calibrate again before Update can start
            // another game.
            GenericPoseManager.instance.UserCalibrated = false;
            if (idleCamera)
            {
                gameCamera.enabled = false;
                idleCamera.enabled = true;
            }
            UIController.instance.uiGameplay.SetActive(false);
            UIController.instance.EnableUiIdleScreen(true);
            if (uiCountdown)
            {
                uiCountdown.CancelCountdown();
                uiCountdown.countdownDone = false;
            }
            // Hides the area info text for the next 60 s; see Update.
            lastPlayed = Time.time;

            if (Glow)
            {
                // Show round glow
                Glow.SetActive(true);
                Glow.transform.localScale = Vector3.one;
            }

            if (robotController)
            {
                robotController.transform.parent.localScale = Vector3.one; // reset robot size
            }

            // Clearing this lets Update detect the next user.
            disableUpdate = false;
            allowOverlays = false;

            UIController.instance.uiOverlays.ShowPlayAreaPrompt(false);

            AudioController.instance?.ChangeMusicTo(Music.Idle);

            UIController.instance.uiTrail1?.SetActive(false);
            UIController.instance.uiTrail2?.SetActive(false);


            // Disable two cubes question if visible
            Transform flexibleQuestion = UIController.instance.transform.Find("QuestionFlexible");
            if (flexibleQuestion != null)
            {
                flexibleQuestion.gameObject.SetActive(false);
            }

            // ToggleNight runs only when an EnvironmentController exists and is not in its day
            // state.
            if (EnvironmentController.instance != null && !EnvironmentController.instance.isDay)
            {
                EnvironmentController.instance.ToggleNight(1f);
            }

        }

        /// <summary>
        /// Starts a game without the transition coroutine: no robot shrink, logo fade or setup
        /// questions, just the camera swap, UI changes and countdown.
        /// </summary>
        public void ChangeToGameInstant()
        {
            disableUpdate = true;
            if (idleCamera)
            {
                gameCamera.enabled = true;
                idleCamera.enabled = false;
            }
            UIController.instance.EnableUiCursor(false);
            UIController.instance.EnableUiIdleScreen(false);
            robotController.Idle();
            countdown.SetActive(true);
            UIController.instance.uiGameplay.SetActive(true);
            allowOverlays = true;
        }

        /// <summary>
        /// Setting disableUpdate first stops Update from calling this again on later frames while
        /// the coroutine runs. Setting configResponseReceived here lets the coroutine's wait loop
        /// pass on its first check.
        /// </summary>
        public void ChangeToGame()
        {
            disableUpdate = true;

            if (Glow)
            {
                Glow.transform.localScale = Vector3.one;
            }

            if (robotController)
            {
                robotController.transform.parent.localScale = Vector3.one; // reset robot size
            }

            uiIdleScreen.GameStart();

            if (UIController.instance.uiTrail1 && UIController.instance.uiTrail2)
            {
                UIController.instance.uiTrail1?.SetActive(false);
                UIController.instance.uiTrail2?.SetActive(false);
            }

            configResponseReceived = true;

            StartCoroutine(ChangeToGameDelayed());
        }

        /// <summary>
        /// Waits 2 s of scaled time before it switches to idle music.
        /// </summary>
        IEnumerator StartIdleMusicDelayed()
        {
            yield return new WaitForSeconds(2f);
            AudioController.instance?.ChangeMusicTo(Music.Idle);
        }

        /// <summary>
        /// Runs the transition from idle into a game, then each setup step in a fixed order; a
        /// timeout or a lost user during a question calls ChangeToIdle and ends the coroutine
        /// early.
        /// </summary>
        IEnumerator ChangeToGameDelayed()
        {

            UIController.instance.GetScoreCanvas().DisableCanvas();

            float sizeTimer = 0f;
            float sizeValue = 1f;

            uiIdleScreen.normalText.text = LocalizationManager.instance.GetText("I_WAVE_DONE");
            uiIdleScreen.normalTextBounce.Animate();

            // One WaitForEndOfFrame instance is reused by every per-frame loop below.
            WaitForEndOfFrame waitFOEF = new WaitForEndOfFrame();

            if (robotController)
            {
                robotController.Jump();
            }

            if (Glow)
            {
                Glow.SetActive(false);
            }
            uiIdleScreen.uiGlowFlash.transform.localScale = Vector3.zero;
            uiIdleScreen.uiGlowFlash.gameObject.SetActive(true);
            uiIdleScreen.uiGlowFlash.GetComponent<Animator>().SetTrigger("grow");

            // A short pause gives the flash animation a start before the robot shrinks.
            yield return new WaitForSeconds(0.05f);

            if (robotController)
            {
                // fancy shrink
                while (sizeTimer < 1f)
                {
                    // sizeTimer grows by 2 per second, so the shrink lasts about 0.5 s; with
                    // deltaTime 0.02 the scale goes 0.96, 0.92, and so on. Once sizeTimer passes 1
                    // the scale is clamped to 0.0001 instead of going negative.
                    sizeTimer += Time.deltaTime * 2f;
                    sizeValue = 1f - sizeTimer;
                    if (sizeValue < 0f)
                    {
                        sizeValue = 0.0001f;
                    }

                    robotController.transform.parent.localScale = new Vector3(sizeValue, sizeValue, sizeValue);
                    yield return waitFOEF;
                }
            }

            UIController.instance.EnableUiCursor(false);

            logoCanvasGroup.alpha = 0f;
            UIController.instance.uiLogo.SetActive(true);
            // Alpha rises by deltaTime per frame, so the fade-in takes about 1 s; after it passes
            // 0.99 it is set to exactly 1.
            while (logoCanvasGroup.alpha < 0.99f)
            {
                logoCanvasGroup.alpha += Time.deltaTime;
                yield return waitFOEF;
            }
            logoCanvasGroup.alpha = 1f;

            uiIdleScreen.uiGlowFlash.gameObject.SetActive(false);

            UIController.instance.EnableUiIdleScreen(false);
            UIController.instance.EnableUiCursor(false);

            robotController?.Idle();

            gameCamera.enabled = true;
            if (idleCamera)
            {
                idleCamera.enabled = false;
            }

            if (Glow)
            {
                Glow.SetActive(true);
            }

            playerController.playerGraphics.DisableOutline();

            if (Glow)
            {
                Glow.transform.localScale = Vector3.one;
                Glow.SetActive(false);
            }
            // The robot's scale returns to 1 after the camera switch, so it is normal size the
            // next time the idle camera shows it.
            if (robotController)
            {
                robotController.transform.parent.localScale = Vector3.one; // reset robot size
            }


            while (!configResponseReceived)
            {
                // wait for config response
                // do not time-out, since they might be playing offline
                Debug.Log("Waiting for config response");
                yield return new WaitForSecondsRealtime(1f);
            }

            // The track is looked up here and reset at the end with the player's program.
            TrackGenerator track = FindObjectOfType<TrackGenerator>();

            yield return new WaitForSeconds(1f);

            // The logo stays up until the fade has run for screenTransitionDuration.
            UIController.instance.TransitionFade();

            yield return new WaitForSeconds(UIController.instance.screenTransitionDuration);
            UIController.instance.uiLogo.SetActive(false);

            if (GenericPoseManager.instance != null && !GenericPoseManager.instance.UserDetected)
            {
                // player is no longer in the game area, return to idle screen instead
                ChangeToIdle();
                yield break;
            }


            // The QR reader is shown before the game only when it is enabled and not set to run
            // after the game; the stored name and id are cleared first.
            if (MibevikData.Instance.showQrReader && MibevikData.Instance.qrReaderAfterGame == false)
            {
                Debug.Log("Showing QR reader");

                // reset username and playerid, in case they quit during training
                MibevikData.Instance.latestPlayerName = "";
                MibevikData.playerId = "";

                // Searched for under UIController's parent, including inactive objects, and cached
                // for later sessions.
                if (!uiWebcamQrReader)
                {
                    uiWebcamQrReader = UIController.instance.transform.parent.gameObject.GetComponentInChildren<UIWebcamQrReader>(true);
                }
                if (uiWebcamQrReader)
                {
                    uiWebcamQrReader.gameObject.SetActive(true);
                    // wait for a while to make sure the camera is active and the previous scene disposed of
                    yield return new WaitForSecondsRealtime(1f);

                    // The coroutine stays here until the reader deactivates its own GameObject.
                    while (uiWebcamQrReader.gameObject.activeSelf)
                    {
                        yield return null;
                    }
                }
            }

            // A painBefore of -1 means not yet recorded. The loop polls until the scale reports a
            // level of 0 or more, then stores it and adds it as the PainBefore result. If no scale
            // exists, an error is logged and setup goes on.
            if (MibevikData.Instance.askPainBefore && MibevikData.Instance.painBefore == -1)
            {
                UIPainScale painScale = UIController.instance.ShowPainScale();
                if (painScale != null)
                {
                    while (painScale.selectedPainLevel < 0)
                    {
                        yield return waitFOEF;
                    }

                    MibevikData.Instance.painBefore = painScale.selectedPainLevel;
                    Debug.Log("Pain before: " + MibevikData.Instance.painBefore);

                    MibevikData.Instance.AddResult("PainBefore", painScale.selectedPainLevel);
                }
                else
                {
                    Debug.LogError("No pain scale found");
                }
            }

            // The spline follower is enabled before the remaining questions are shown.
            playerController.EnableSplineFollower();


            // Player achievements
            if (MibevikData.Instance.exercises == null && MibevikData.Difficulty.enableAchievements)
            {
                UIController.instance.uiCampaign.SetActive(true);
                yield return new WaitForSeconds(4f);

                UIController.instance.TransitionFade();
                yield return new WaitForSeconds(UIController.instance.screenTransitionDuration);
                UIController.instance.uiCampaign.SetActive(false);

            }

            UIController.instance.uiGameplay.SetActive(true);

            // The answer tutorial is shown with the first question only. verticalSelectionReset
            // records whether verticalSelection has already been reset in this run.
            bool questionAnswerTutorial = true;
            bool verticalSelectionReset = false;


            // The difficulty question appears only with two or more levels. A selection of true
            // chooses level 1 and false chooses level 0; a timeout returns to idle.
            if (MibevikData.Instance.DifficultyLevels.Count > 1)
            {
                if (!verticalSelectionReset)
                {
                    // reset vertical selection before first usage, in case it was true under the previous template
                    MibevikData.Instance.verticalSelection = false;
                    verticalSelectionReset = true;
                }
                UIQuestionFlexible difficultyQuestion = UIController.instance.transform.Find("QuestionFlexible").GetComponent<UIQuestionFlexible>();
                difficultyQuestion.EnableWithQuestion(LocalizationManager.instance.GetText("UI_CHOOSE_CONFIG"), null, questionAnswerTutorial, false); // always horizontal for two cubes
                difficultyQuestion.SetDifficultyNames();
                questionAnswerTutorial = false; // no need to show tutorial next time
                while (!difficultyQuestion.selectionDone)
                {
                    if (difficultyQuestion.timedOut)
                    {
                        ChangeToIdle();
                        difficultyQuestion.gameObject.SetActive(false);
                        yield break;
                    }
                    yield return null;
                }
                MibevikData.Instance.currentDifficultyLevel = difficultyQuestion.selection ? 1 : 0;
            }

            // Enable hearts if they are part of the current difficulty
            playerController.failsEndGame = MibevikData.Difficulty.useHearts;
            if (UIController.instance != null)
            {
                if (MibevikData.Difficulty.useHearts)
                {
                    UIController.instance.uiGameplay.GetComponent<UIGameplay>().warningCards.ShowHearts();
                }
                else
                {
                    UIController.instance.uiGameplay.GetComponent<UIGameplay>().warningCards.HideHearts();
                }
            }

            // Placer for platform type minigames
            if (MibevikData.Difficulty.enableBenches)
            {
                // Benches turn the minigame portal placer off; otherwise it is turned on.
                FindObjectOfType<MinigamePortalPlacer>(true).DisablePlacer();
            }
            else
            {
                FindObjectOfType<MinigamePortalPlacer>(true).EnablePlacer();
            }

            // Critical for loading minigames: refetch list of minigames if difficulty has changed
            // This will also filter player dependent on preferences
            // This should happen before the player selects if they want to play sitting or standing, since the list of 
            // available minigames may depend on the difficulty level
            if (previousDifficulty == null || !previousDifficulty.Equals(MibevikData.Difficulty))
            {
                Debug.Log("Filtering and shuffling minigames");
                MinigameLoader loader = FindObjectOfType<MinigameLoader>();
                // As in the loader, prescribed exercises keep their own scene list and order.
                if (loader && (MibevikData.Instance.exercises == null || MibevikData.Instance.exercises.Length == 0))
                {
                    loader.FilterMinigamesByDifficulty();
                    loader.RandomizeMinigameOrder();
                }
            }
            // Remembers this session's difficulty for the comparison above in the next session.
            previousDifficulty = MibevikData.Difficulty;


            // The sitting-or-standing question needs at least one difficulty level and the
            // askSittingOrStanding flag; the sign is moved to a random position before the
            // question appears.
            if (MibevikData.Instance.DifficultyLevels.Count > 0 && MibevikData.Difficulty.askSittingOrStanding)
            {
                // move sign before player selects the difficulty
                ElderTrackSelector sign = FindObjectOfType<ElderTrackSelector>();
                if (sign != null)
                {
                    sign.SelectRandom();
                }
                if (!verticalSelectionReset)
                {
                    MibevikData.Instance.verticalSelection = false; // reset alignment in case previous difficulty level had vertical alignment
                }
                UIQuestionFlexible difficultyQuestion = UIController.instance.GetComponentInChildren<UIQuestionFlexible>(true);
                difficultyQuestion.EnableWithQuestion(LocalizationManager.instance.GetText("D_WALK_SITTING"), "Sitting", questionAnswerTutorial, MibevikData.Instance.verticalSelection);

                // Counts continuous seconds without a user; a detected user resets it. For
                // example, 3 s away, a return, then 3 s away again does not reach 5 and does not
                // return to idle.
                float userLost = 0;
                while (!difficultyQuestion.selectionDone)
                {
                    if (difficultyQuestion.timedOut)
                    {
                        ChangeToIdle();
                        difficultyQuestion.gameObject.SetActive(false);
                        yield break;
                    }

                    if (GenericPoseManager.instance != null && !GenericPoseManager.instance.UserDetected)
                    {
                        userLost += Time.deltaTime;
                        if (userLost > 5f)
                        {
                            // Player has been lost for 5 seconds, return to idle screen instead
                            ChangeToIdle();
                            difficultyQuestion.gameObject.SetActive(false);
                            yield break;
                        }
                    }
                    else
                    {
                        userLost = 0f;
                    }

                    yield return null;
                }


                // This local variable shadows the field. A selection of true means sitting, so
                // canStand becomes false.
                PlayerController playerController = FindObjectOfType<PlayerController>();
                if (playerController)
                {
                    playerController.canStand = !difficultyQuestion.selection;
                }
            }
            else
            {
                // Without the question, the player is always allowed to stand.
                PlayerController playerController = FindObjectOfType<PlayerController>();
                if (playerController)
                {
                    playerController.canStand = true;
                }
            }
            // Resets the track, if one exists, using the field playerController's program.
            track?.ResetTrack(playerController.program);

            // The REST session always starts, but the Network game starts only when an instance
            // exists and is connected.
            StartCoroutine(RestNetwork.instance.StartSession());
            if (Network.instance != null && Network.IsConnected) Network.instance.StartNewGame();

            // The short tutorial runs when it has never been shown (time 0) or more than 600 s
            // ago: last shown at 100, it is skipped at 650 and shown at 701. The timestamp is
            // updated before it is shown.
            if (MibevikData.Instance.latestUITutorialTime == 0f || Time.time - MibevikData.Instance.latestUITutorialTime > 600f)
            {
                MibevikData.Instance.latestUITutorialTime = Time.time;

                // show short tutorial of UI symbols
                UITutorialDisplay tutorial = UIController.instance.GetComponentInChildren<UITutorialDisplay>(true);
                tutorial.tutorialDone = false;
                tutorial.ShowTutorialShort();
                while (!tutorial.tutorialDone)
                {
                    yield return null;
                }
            }

            // send out initial configuration to storage
            if (GameEventManager.instance != null)
            {
                // GameStart goes first, then the platform, device and OS info, the optional
                // version text from the Resources "version" asset, the language, and the
                // difficulty serialized as JSON with Newtonsoft.
                GameEventManager.instance.AddEvent(MibevikEvent.GameStart, "");
                GameEventManager.instance.AddEvent(MibevikEvent.GamePlatformInfo, Application.platform.ToString());
                GameEventManager.instance.AddEvent(MibevikEvent.GameDeviceInfo, SystemInfo.deviceModel);
                GameEventManager.instance.AddEvent(MibevikEvent.GameOSInfo, SystemInfo.operatingSystem);
                TextAsset versionFile = Resources.Load<TextAsset>("version");
                if (versionFile != null)
                {
                    GameEventManager.instance.AddEvent(MibevikEvent.GameVersionInfo, versionFile.text);
                }
                if (LocalizationManager.instance != null)
                {
                    GameEventManager.instance.AddEvent(MibevikEvent.GameLanguageInfo, LocalizationManager.instance.CurrentLanguage());
                }

                GameEventManager.instance.AddEvent(MibevikEvent.GameConfigInfo, Newtonsoft.Json.JsonConvert.SerializeObject(MibevikData.Difficulty));

                // Logs the standing or sitting event from the canStand value set by the question
                // above.
                if (FindObjectOfType<PlayerController>().canStand)
                {
                    GameEventManager.instance.AddEvent(MibevikEvent.GamePlayingStandingUp, "");
                }
                else
                {
                    GameEventManager.instance.AddEvent(MibevikEvent.GamePlayingSittingDown, "");
                }
            }

            // The countdown, overlays and game music come last, after every setup step has
            // finished.
            countdown.SetActive(true);

            allowOverlays = true;

            AudioController.instance?.ChangeMusicTo(Music.Game);

        }

        /// <summary>
        /// Stores the response from the API in the app.
        /// </summary>
        private void StoreConfig(QueryResponse response)
        {
            configResponseReceived = true;

            Network.instance.StoreLatestConfig(response);
        }

    }
}
