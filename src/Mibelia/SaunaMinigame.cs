/*
 * Runs a timed water-throwing sauna game. Low-throw gestures from the GestureManager call
 * ThrowWater, which, outside a 2-second cooldown, adds 3 points and raises a target temperature.
 * Update animates a meter that climbs toward that target and otherwise cools, reminding the player
 * after 5 seconds of cooling. When standalone, Start launches pose decoding and the tutorial
 * itself; otherwise SaunaManager calls ShowTutorial or StartGame. The game ends 45 seconds after
 * StartGame, shows stars for the points, and after 4 seconds reports them to SaunaManager.
 */
using System.Collections;
using UnityEngine;

namespace Mibelia
{
    public class SaunaMinigame : MonoBehaviour, GestureListener
    {
        public AudioClip steamSound;
        public ParticleSystem steamParticles;

        /// <summary>
        /// When true, Start launches pose decoding and the tutorial; when false, SaunaManager
        /// starts the game and this object's audio listener is disabled.
        /// </summary>
        public bool standalone = true;

        public Transform meterParticleLowPoint;
        public Transform meterParticleHighPoint;
        public ParticleSystem meterParticles;
        public bool meterParticlesPlaying;

        public GameObject tutorial;

        public Transform meterLiquid;
        public UIPlusStarsCounterEffect plusStarsEffect;
        public TMPro.TextMeshProUGUI timeText;
        public TMPro.TextMeshProUGUI notificationText;
        public RectTransform cornerPose;
        public RectTransform cornerExercise;
        public UIExerciseInstruction cornerInstruction;
        public AudioListener audioListener;
        public int points;        

        // Settings
        readonly float gameDuration = 45f;
        /// <summary>
        /// Throws are ignored for 2 seconds after the last one, each throw adds 15 to the target,
        /// and the meter stays between 10 and 140.
        /// </summary>
        readonly float throwCooldownDuration = 2f;
        readonly float throwTemperatureIncrease = 15f;
        readonly float temperatureLimitHigh = 140f;
        readonly float temperatureLimitLow = 10f;

        /// <summary>
        /// Stays 0 until StartGame; this is how Update tells whether the clock is running.
        /// </summary>
        float gameStartTime;
        float lastThrowTime;
        /// <summary>
        /// Seconds spent cooling, reset when a rise finishes and after each reminder.
        /// </summary>
        float temperatureFallTime;

        // states
        float meterNow;
        /// <summary>
        /// meterNow is the displayed level, which chases temperatureNow, the target set by throws.
        /// </summary>
        float temperatureNow;
        bool temperatureRising;
        bool tutorialShowing;
        bool gameEnding;
        /// <summary>
        /// Side of the gesture that triggered the current throw, set just before ThrowWater reads
        /// it.
        /// </summary>
        bool lowThrowRight;

        private UIMinigameCanvas minigameCanvas;
        private Coroutine tutorialCoroutine;

        private void Awake()
        {
            if (UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();
        }

        private void Start()
        {
            // start the game when tutorial is manually turned off
            if (standalone)
            {
                var poseNet = FindObjectOfType<PoseNetPoseDecoder>();
                poseNet.LaunchPoseNet(-1);
                ShowTutorial();
            }
            else
            {
                audioListener.enabled = false;
            } 

            RegisterGestures();

            temperatureNow = 10;
            meterNow = 10;

            var aspect = (float)Screen.width / (float)Screen.height;
            // Portrait or square screens halve the corner pose and exercise panels.
            if (aspect <= 1)
            {
                Vector3 scale = new Vector3(0.5f, 0.5f, 1f);
                cornerPose.localScale = scale;
                cornerExercise.localScale = scale;
            }

            temperatureFallTime = 0;
            // Throws are blocked for 2 seconds after Start; StartGame later backdates this value
            // so the first throw during play counts at once.
            lastThrowTime = Time.time;
            meterParticles.Stop();
            meterParticlesPlaying = false;
            minigameCanvas.SetTimerText(gameDuration.ToString("0.0"));
        }

        private void Update()
        {
            if (tutorialShowing)
                return;

            // While no user is detected, the meter and timer text freeze. The end check uses
            // Time.time, though, so time away still counts toward the 45 seconds.
            if (!GenericPoseManager.instance.UserDetected)
                return;

            if (gameEnding)
                return;

            if (temperatureRising)
            {
                if(!meterParticlesPlaying)
                {
                    meterParticlesPlaying = true;
                    meterParticles.Play();
                }

                // Rises at 5 per second until it passes the target or the 140 cap. Example: with a
                // target of 55 and the meter at 40, the rise takes about 3 seconds.
                meterNow += Time.deltaTime * 5;
                if (meterNow > temperatureLimitHigh)
                {
                    meterNow = temperatureLimitHigh;
                    temperatureFallTime = 0;
                    temperatureRising = false;
                }
                else if (meterNow > temperatureNow)
                {
                    temperatureFallTime = 0;
                    temperatureRising = false;
                }

                meterLiquid.transform.localScale = new Vector3(100, 100, meterNow * 100);
            }
            else
            {
                if (meterParticlesPlaying)
                {
                    meterParticlesPlaying = false;
                    meterParticles.Stop();
                }

                // Cools at 4 per second down to 10, and the target follows the meter, so the next
                // throw adds 15 to the current level.
                meterNow -= Time.deltaTime * 4;
                if (meterNow < temperatureLimitLow)
                    meterNow = temperatureLimitLow;

                temperatureNow = meterNow;
                meterLiquid.transform.localScale = new Vector3(100, 100, meterNow * 100);

                // After more than 5 seconds of cooling, shows a throw reminder and plays the voice
                // line, then restarts the count.
                temperatureFallTime += Time.deltaTime;
                if (temperatureFallTime > 5)
                {
                    StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_SAUNA_THROW"), 3));
                    AudioController.instance.PlayLocalizedVoice("Sauna_Throw_Water_Hands");
                    temperatureFallTime = 0;
                }                
            }

            // Maps the meter onto the particle rail: 75 gives (75 - 10) / 130 = 0.5, halfway
            // between the low and high points.
            float normalisedMeter = (meterNow - temperatureLimitLow) / (temperatureLimitHigh - temperatureLimitLow);
            meterParticles.transform.position = new Vector3(meterParticles.transform.position.x, normalisedMeter * (meterParticleHighPoint.position.y - meterParticleLowPoint.position.y) + meterParticleLowPoint.position.y, meterParticles.transform.position.z);

            if (gameStartTime > 0)
                minigameCanvas.SetTimerText((gameDuration - (Time.time - gameStartTime)).ToString("0.0"));
            // Ends once 45 seconds have passed since StartGame; gameEnding then stops further
            // updates.
            if (gameStartTime > 0 && Time.time - gameStartTime > gameDuration)
            {
                minigameCanvas.SetTimerText("0.0");
                OnGameEnd();
            }
        }

        private void OnDestroy()
        {
            UnRegisterGestures();
        }

        /// <summary>
        /// Ignored outside play and within 2 seconds of the previous throw.
        /// </summary>
        void ThrowWater()
        {
            if (tutorialShowing)
                return;

            if (gameEnding)
                return;

            if (Time.time - lastThrowTime < throwCooldownDuration)
                return;

            // Reports which side threw, when an event manager exists.
            if (lowThrowRight)
            {
                if (GameEventManager.instance != null)
                    GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseLowThrowRight, "");
            }
            else
            {
                if (GameEventManager.instance != null)
                    GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseLowThrowLeft, "");
            }

            AudioController.PlayClip2d(steamSound, 0.75f);
            steamParticles.Play();
            // Raises the target, capped at 140; the meter catches up in Update.
            temperatureNow += throwTemperatureIncrease;
            if (temperatureNow > temperatureLimitHigh)
                temperatureNow = temperatureLimitHigh;

            temperatureRising = true;
            lastThrowTime = Time.time;

            points += 3;
        }

        /// <summary>
        /// Runs once, because gameEnding stops Update. The win notification is skipped if another
        /// notification is still showing.
        /// </summary>
        void OnGameEnd()
        {   
            gameEnding = true;

            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_MUSHROOM_WIN"), 5));

            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// After 4 scaled seconds, hides the canvas and hands the points to SaunaManager if one is
        /// found.
        /// </summary>
        IEnumerator GameEnding()
        {
            yield return new WaitForSeconds(4);
            minigameCanvas.DisableCanvas();
            FindObjectOfType<SaunaManager>()?.MinigameEnd(points);
        }

        /// <summary>
        /// Shows one notification at a time. A call made while text is visible returns without
        /// showing anything, and the text is cleared after the given real-time seconds.
        /// </summary>
        IEnumerator ShowNotification(string notification, float duration)
        {
            if (notificationText.text != "")
                yield break;

            notificationText.text = notification;
            yield return new WaitForSecondsRealtime(duration);
            notificationText.text = "";
        }

        public void ShowTutorial()
        {
            // Stopping all coroutines first keeps a second tutorial loop or checker from running
            // alongside the new ones.
            StopAllCoroutines();

            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            minigameCanvas.EnableCanvas();
            tutorialCoroutine = StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator TutorialCloseChecker()
        {
            yield return null;

            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    minigameCanvas.CloseTutorial();
                    // Stops the tutorial loop through its stored handle before starting play.
                    if (tutorialCoroutine != null)
                        StopCoroutine(tutorialCoroutine);
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Repeats the instruction, animation trigger and voice line every 8 real seconds while
        /// tutorialShowing holds; if the flag is cleared while it waits, it starts the game itself.
        /// </summary>
        IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.OpenTutorial();

            while (tutorialShowing)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_SAUNA_GAME"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_SAUNA_THROW"));
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Sauna");
                AudioController.instance.PlayLocalizedVoice("Sauna_Throw_Water_Hands");
                yield return new WaitForSecondsRealtime(4);

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }

            tutorialShowing = false;
            StartGame();
        }

        public void StartGame()
        {
            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_SAUNA_THROW"));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Sauna");
            gameStartTime = Time.time;
            // Backdates the last throw by the cooldown so the first throw is accepted immediately.
            lastThrowTime = Time.time - throwCooldownDuration;
        }

        public void StopGame()
        {
            // Setting gameEnding makes Update and ThrowWater return early.
            gameEnding = true;
            StopAllCoroutines();
        }

        /// <summary>
        /// Subscribes to gesture callbacks and adds both low-throw gestures; this is skipped when
        /// no GestureManager exists.
        /// </summary>
        void RegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
                GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
            }
        }

        void UnRegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new LowThrowRightGesture());
                GestureManager.instance.RemoveGesture(new LowThrowLeftGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// Records the throwing side before calling ThrowWater, which uses it for the event; other
        /// gesture names are ignored.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            switch (gesture.Name)
            {
                case "lowthrowright":
                    lowThrowRight = true;
                    ThrowWater();
                    break;
                case "lowthrowleft":
                    lowThrowRight = false;
                    ThrowWater();
                    break;
                default:
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
