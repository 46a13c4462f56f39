/*
 * Runs the dodgeball minigame. An aim line sweeps back and forth at the current throw point, and a
 * completed left or right hook gesture launches the ball along it, with a 1.5-second cooldown
 * between throws. The game moves through a tutorial, a delayed start, a 30-second timer and an end
 * screen. Each stage is a coroutine, and StartGame and OnGameEnd call StopAllCoroutines before
 * starting the next one. When time runs out, the points are shown as stars and passed to
 * DodgeballManager.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace Mibelia
{
    public class DodgeBallMinigame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Fetched lazily from UIController in ShowTutorial or StartGame; every later canvas call
        /// assumes it was found.
        /// </summary>
        private UIMinigameCanvas minigameCanvas;

        private PoseNetPoseDecoder poseNet;

        private bool lineAim = true;
        public GameObject ball;
        public Rigidbody ballRB;
        public Transform[] throwPoints;
        public Transform[] aimLines;
        private float maxAimLineRotationAngle = 25f;
        /// <summary>
        /// Either 1 or -1; it flips when the angle passes a bound.
        /// </summary>
        private float aimLineRotationDirection = 1f;

        public int ballsForEachThrowPoint;

        private int currentThrowPoint;

        /// <summary>
        /// Sweep speed in degrees per second; the angle starts at 0.
        /// </summary>
        private float aimLineSpeed = 13f, currentAimLineRotationAngle;

        private bool tutorialShowing = false;
        /// <summary>
        /// Read at game end for the end-screen stars and for the value handed to DodgeballManager.
        /// </summary>
        public int points;
        private float gameTime = 30f;
        private float startTime;
        private bool gameStarted;
        private bool gameEnding;
        public GameObject target;
        /// <summary>
        /// Set by the gesture handler after a throw and cleared by ThrowCoolDown.
        /// </summary>
        private bool throwCoolDown = false;

        public Animator animator;

        // Start is called before the first frame update
        private void Start()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RightHookGesture());
                GestureManager.instance.RegisterGesture(new LeftHookGesture());
            }
            SpawnTarget();
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new RightHookGesture());
                GestureManager.instance.RemoveGesture(new LeftHookGesture());

                GestureManager.instance.RemoveListener(this);
            }
        }

        // Update is called once per frame
        private void Update()
        {
            // Once the game is ending, the timer and the aim sweep both stop.
            if (gameEnding) return;

            // The timer runs only after StartGameDelayed sets gameStarted, but the aim line sweeps
            // before that too.
            if (gameStarted)
                Timer();

            #region ?

            // The bound is checked before the step, so the angle can pass ±25 by one frame's step
            // before it is clamped and reversed. At 60 fps a step is about 13/60 ≈ 0.22 degrees,
            // and a sweep from -25 to 25 takes about 50/13 ≈ 3.8 seconds.
            if (currentAimLineRotationAngle < -maxAimLineRotationAngle)
            {
                aimLineRotationDirection = 1f;
                currentAimLineRotationAngle = -maxAimLineRotationAngle;
            }
            else if (currentAimLineRotationAngle > maxAimLineRotationAngle)
            {
                aimLineRotationDirection = -1f;
                currentAimLineRotationAngle = maxAimLineRotationAngle;
            }

            currentAimLineRotationAngle += aimLineSpeed * Time.deltaTime * aimLineRotationDirection;
            // Only the yaw is driven; the line's existing pitch is kept and its roll is zeroed.
            aimLines[currentThrowPoint].localRotation =
                Quaternion.Euler(aimLines[currentThrowPoint].localRotation.eulerAngles.x, currentAimLineRotationAngle, 0);

            #endregion
        }

        private void MoveBall()
        {
            ballRB.isKinematic = false;
            // Turning off kinematic hands the ball to physics; the impulse has a magnitude from 11
            // to 11.25 along the aim line's forward direction.
            ballRB.AddForce(aimLines[currentThrowPoint].forward * (11 + Random.Range(0f, 0.25f)),ForceMode.Impulse);
            StartCoroutine(ThrowCoolDown());
        }

        private IEnumerator ThrowCoolDown()
        {
            // A realtime wait, so the cooldown does not depend on Time.timeScale.
            yield return new WaitForSecondsRealtime(1.5f);
            throwCoolDown = false;
        }

        public void ResetBallDelay()
        {
            StartCoroutine(BallResetDelay());
        }

        private IEnumerator BallResetDelay()
        {
            yield return new WaitForSecondsRealtime(1f);
            ResetBall();
        }
        public void ResetBall()
        {
            // Puts the ball back at a fixed world position and makes it kinematic, so physics no
            // longer moves it until the next throw.
            ball.transform.position = new Vector3(-801.2f, -103.34f, -610.7f);
            ballRB.isKinematic = true;
        }

        public void SpawnTarget()
        {
            // The target's x is picked between -803 and -799; y and z are fixed.
            float x = Random.Range(-803f, -799f);
            target.transform.position = new Vector3(x, -103.87f, -605f);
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

        public void RehabotAnimation()
        {
            animator.SetTrigger("Trigger");
        }

        //gesture
        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Gestures are ignored during the tutorial, including the one-second start delay, and
            // once the game is ending.
            if (tutorialShowing) return;
            if (gameEnding) return;

            string s = gesture.Name;
            switch (s)
            {
                case "righthook":
                {
                    // Both hooks throw the same way. The flag can be set after MoveBall because
                    // ThrowCoolDown yields before it clears the flag.
                    if (!throwCoolDown)
                    {
                        MoveBall();
                        throwCoolDown = true;
                    }

                    break;
                }
                case "lefthook":
                {
                    if (!throwCoolDown)
                    {
                        MoveBall();
                        throwCoolDown = true;
                    }

                    break;
                }
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        private void Timer()
        {
            // Remaining time is gameTime minus elapsed time, formatted with one decimal in the
            // invariant culture. For example, 12.34 s elapsed gives 17.66, shown as "17.7". At 30
            // s the text is pinned to "0.0" and the game ends; gameEnding then stops Update from
            // calling this again.
            if (Time.time - startTime >= gameTime)
            {
                minigameCanvas.SetTimerText("0.0");
                OnGameEnd();
            }
            else
            {
                minigameCanvas.SetTimerText((gameTime - (Time.time - startTime)).ToString("F1",CultureInfo.InvariantCulture));
            }
        }

        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            // Both coroutines run together: Tutorial repeats the instructions, and
            // TutorialCloseChecker polls for the player closing the tutorial.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();
            
            // Repeats every 8 seconds with no exit of its own; it stops only when StartGame calls
            // StopAllCoroutines.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_DODGEBALL"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_DODGEBALL_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("Dodgeball_Tutorial");
                yield return new WaitForSecondsRealtime(4.0f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before the first poll.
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
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            // Clears the tutorial coroutines and any earlier start before the start sequence runs.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        private IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetTimerText(gameTime.ToString("F1",CultureInfo.InvariantCulture));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("DartThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_DODGEBALL_THROW"));
            // A scaled wait, unlike the realtime waits elsewhere; the timer start and gesture
            // input are held back until it passes.
            yield return new WaitForSeconds(1f);
            startTime = Time.time;
            gameStarted = true;
            // Clearing this last keeps gestures ignored until the clock starts.
            tutorialShowing = false;
        }

        public void StopGame()
        {
            // Stops coroutines only; the flags and Update are left as they are.
            StopAllCoroutines();
        }

        private void OnGameEnd()
        {
            // Set first, so Update stops the timer and the aim line, and gestures are ignored
            // while the end screen shows.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        private IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // The result reaches the manager's callback only if a DodgeballManager exists in the
            // scene.
            Object.FindObjectOfType<DodgeballManager>()?.MinigameEnd(points);
        }
    }
}
