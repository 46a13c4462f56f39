/*
 * Runs a timed snowball-throwing round. An aim line sweeps from side to side, and either hook
 * gesture launches the ball along it, followed by a short cooldown. The target sits at a random
 * spot. A 30-second timer counts down once the game starts, after which the end screen shows the
 * points and reports them to SnowBallFightManager. Ball resets come from outside through
 * ResetBall, as SnowBallReset does on ground or score contact, and the tutorial, start and ending
 * flags gate Update and the gesture callback.
 */
using UnityEngine;
using System.Collections;
using PriteFen;
using System.Globalization;

namespace Mibelia
{
    public class SnowBallFight : MonoBehaviour, GestureListener
    {
        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;

        public GameObject ball;
        public Rigidbody ballRB;
        public Transform[] throwPoints;
        public Transform[] aimLines;
        public int ballsForEachThrowPoint;
        /// <summary>
        /// Index into throwPoints and aimLines for the aim line that is swept and used for throws.
        /// </summary>
        private int currentThrowPoint = 0;

        private bool lineAim = true;

        /// <summary>
        /// The sweep runs between -25 and +25 degrees about Y at 13 degrees per second, so one pass
        /// from side to side takes about 3.8 s.
        /// </summary>
        private float maxAimLineRotationAngle = 25f;
        private float currentAimLineRotationAngle;
        private float aimLineRotationDirection = 1;
        private float aimLineSpeed = 13f;


        //GamePlay
        private bool tutorialShowing;
        /// <summary>
        /// Shown on the end screen and reported to the manager as the final score.
        /// </summary>
        public int points;
        /// <summary>
        /// Round length in seconds, counted from startTime.
        /// </summary>
        private float gameTime = 30f;
        private float startTime;
        private bool gameStarted;
        private bool gameEnding;

        //target
        public GameObject target;

        //Variables
        private bool throwCoolDown;

        void Start()
        {
            if(GestureManager.instance != null)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RightHookGesture());
                GestureManager.instance.RegisterGesture(new LeftHookGesture());
            }
            
            SpawnTarget();
        }

        private void OnDestroy()
        {
            if(GestureManager.instance != null)
            {
                GestureManager.instance.RemoveGesture(new RightHookGesture());
                GestureManager.instance.RemoveGesture(new LeftHookGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        void Update()
        {
            if (gameEnding) return;

            if (gameStarted) Timer();

            // The angle is clamped and the direction flipped before each step, so it can pass a
            // bound by one frame's step before being pulled back on the next frame.
            if (currentAimLineRotationAngle < -maxAimLineRotationAngle)
            {
                aimLineRotationDirection = 1;
                currentAimLineRotationAngle = -maxAimLineRotationAngle;
            }
            else if (currentAimLineRotationAngle > maxAimLineRotationAngle)
            {
                aimLineRotationDirection = -1;
                currentAimLineRotationAngle = maxAimLineRotationAngle;
            }
            currentAimLineRotationAngle += aimLineSpeed * Time.deltaTime * aimLineRotationDirection;
            // Keeps the line's own X tilt and replaces only its Y angle, with Z set to zero.
            aimLines[currentThrowPoint].localRotation = Quaternion.Euler(aimLines[currentThrowPoint].localRotation.eulerAngles.x, currentAimLineRotationAngle, 0);
        }

        private void MoveBall()
        {
            ballRB.isKinematic = false;
            // The impulse is 11 to 11.25 along the aim line's forward, so throws vary slightly in
            // length. The body is made non-kinematic first so the force can act.
            ballRB.AddForce(aimLines[currentThrowPoint].forward * (11f + UnityEngine.Random.Range(0f,.25f)), ForceMode.Impulse);
            StartCoroutine(ThrowCoolDown());
        }

        private IEnumerator ThrowCoolDown()
        {
            // Throws stay blocked for 1.5 real seconds after each launch.
            yield return new WaitForSecondsRealtime(1.5f);
            throwCoolDown = false;
        }

        public void ResetBall()
        {
            // Returns the ball to a fixed world position and makes it kinematic, so it stays put
            // until the next throw.
            ball.transform.position = new Vector3(-371.17f, 0.662f, -129.88f);

            ballRB.isKinematic = true;
            
        }

        public void SpawnTarget()
        {
            // The target's X is random within a 2.9-unit span; Y and Z are fixed.
            float xPos = UnityEngine.Random.Range(-372.5f, -369.6f);
            target.transform.position = new Vector3(xPos, 0.088f, -125.9f);
            target.SetActive(true);
        }

        public void TargetSpawnDelay()
        {
            StartCoroutine(SpawnTargetDelay());
        }

        public IEnumerator SpawnTargetDelay()
        {
            yield return new WaitForSecondsRealtime(1f);
            SpawnTarget();
        }

        // Gestures

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Both hooks make the same throw and share one cooldown; they differ only in the event
            // they log.
            if (tutorialShowing) return;
            if (gameEnding) return;
            switch (gesture.Name)
            {
                case "righthook":
                    if (!throwCoolDown)
                    {
                        MoveBall();
                        throwCoolDown = true;

                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(MibevikEvent.ExerciseBoxingHookRight, "");
                        }
                        
                    }
                    break;
                case "lefthook":
                    if (!throwCoolDown)
                    {
                        MoveBall();
                        throwCoolDown = true;

                        if(GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(MibevikEvent.ExerciseBoxingHookLeft, "");
                        }
                        
                    }
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        private void Timer()
        {
            if (Time.time - startTime >= gameTime)
            {
                // At or past the limit, the display is pinned to "0.0" and the game ends;
                // gameEnding then stops Update from calling this again.
                minigameCanvas.SetTimerText("0.0");
                OnGameEnd();
            }
            else
            {
                // With 12.34 s elapsed, the display reads "17.7". The invariant culture keeps a
                // dot as the decimal mark in every locale.
                minigameCanvas.SetTimerText((gameTime - (Time.time - startTime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }

        //Game Functions

        public void ShowTutorial()
        {
            // The canvas is fetched here and again in StartGame, since either may run first.
            if(minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_SNOWBALL_TITLE"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_SNOWBALL_TUTORIAL"));
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("InwardThrow");

                // The tutorial voice replays on every 8-second cycle.
                AudioController.instance.PlayLocalizedVoice("Snowball_Tutorial");

                yield return new WaitForSecondsRealtime(4.0f);

                minigameCanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            yield return null;

            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    yield break;
                }

                yield return null;
            }
        }

        public void StartGame()
        {
            // Stops the tutorial loop and the close checker, and also any cooldown or target-delay
            // coroutine that is running.
            StopAllCoroutines();
            if(minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(StartGameDelayed());
        }

        private IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();

            minigameCanvas.HideHearts();

            minigameCanvas.ShowTimer();
            minigameCanvas.SetTimerText(gameTime.ToString("F1", CultureInfo.InvariantCulture));
            
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("InwardThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_SNOWBALL_THROW"));

            // tutorialShowing stays true through this one-second scaled delay, so gestures are
            // still ignored until the timer starts.
            yield return new WaitForSeconds(1.0f);

            startTime = Time.time;
            gameStarted = true;

            tutorialShowing = false;
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        private void OnGameEnd()
        {
            // Update and the gesture callback stop as soon as gameEnding is set.
            gameEnding = true;
            StopAllCoroutines();

            StartCoroutine(GameEnding());
        }

        private IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            // After three scaled seconds, the canvas closes and the score goes to the manager's
            // callback.
            yield return new WaitForSeconds(3.0f);

            minigameCanvas.DisableCanvas();

            SnowBallFightManager manager = FindObjectOfType<SnowBallFightManager>();

            if (manager != null) manager.MinigameEnd(points);
        }
    }
}
