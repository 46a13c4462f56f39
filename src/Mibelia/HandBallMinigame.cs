/*
 * Runs the handball minigame. An aim line sweeps at the throw point, and a hook gesture or the W
 * key throws the ball along it, with a two-second cooldown. The player has five throws. BallReset
 * and DestroyTarget add points, decrement throws and call back into ResetBall and
 * TargetSpawnDelay. Update shows the remaining throws as icons and ends the game when throws reach
 * zero. The tutorial, delayed start and end screen run as coroutines, with StopAllCoroutines
 * between stages.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class HandBallMinigame : MonoBehaviour, GestureListener
    {
        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;
        
        private bool lineAim = true;
        public GameObject ball;
        public Rigidbody ballRB;
        public Transform[] throwPoints;
        public Transform[] aimLines;
        /// <summary>
        /// Lowered to 25 in Start when cognitive difficulty is 0.4 or less.
        /// </summary>
        private float maxAimLineRotationAngle = 30f;
        private float aimLineRotationDirection = 1f;

        public int ballsForEachThrowPoint;
        private int currentThrowPoint;

        private float aimLineSpeed = 13f, currentAimLineRotationAngle;
        
        private bool tutorialShowing = false;
        public int points; 
        /// <summary>
        /// Remaining throws, 5 at the start. BallReset decrements it, and it drives the icons and
        /// the game end.
        /// </summary>
        public int throws = 5;
        private int throwsLeft = 3;
        
        private float startTime;
        private bool gameStarted;
        private bool gameEnding;
        public Text pointsText;
        public Text throwsText;
        public GameObject target;
        /// <summary>
        /// ResetBall respawns the target only while this is set.
        /// </summary>
        public bool targetHit;
        public bool throwCoolDown;
        public GameObject icon1;
        public GameObject icon2;
        public GameObject icon3;
        public GameObject icon4;
        public GameObject icon5;

        public GameObject cam1;
        public GameObject cam2;

        public GameObject icons;

        /// <summary>
        /// The ball's scene position, captured in Start; ResetBall returns the ball here.
        /// </summary>
        private Vector3 startPos;

        // Start is called before the first frame update
        void Start()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new RightHookGesture());
                GestureManager.instance.RegisterGesture(new LeftHookGesture());
            }
            
            // The float cast gives a real aspect ratio. A 1080x1920 screen gives 0.5625 and takes
            // the portrait branch. Integer division of 1920x1080 would give 1, which would also
            // fail the test.
            if ((float) Screen.width / Screen.height > 1f)
            {
                cam1.SetActive(true);
                cam2.SetActive(false);
            }
            else
            {
                // The portrait layout also moves the throw icons.
                icons.transform.localPosition = new Vector3(0, 1115, 0);
                cam2.SetActive(true);
                cam1.SetActive(false);
            }

            startPos = ball.transform.position;
            SpawnTarget();
            throwCoolDown = false;
            
            if (MibevikData.Difficulty.cognitiveDifficulty <= 0.4f)
                maxAimLineRotationAngle = 25;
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
        void Update()
        {
            if (gameEnding) return;

            // During the tutorial the throw icons are hidden and nothing else runs, so the aim
            // line does not sweep and W does nothing.
            if (tutorialShowing)
            {
                icon1.SetActive(false);
                icon2.SetActive(false);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
                return;
            }
            
            // One icon per remaining throw: with 3 throws left, icon1 to icon3 are shown. A value
            // of 0, or any value outside 1 to 5, hides them all.
            if (throws == 5)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(true);
                icon4.SetActive(true);
                icon5.SetActive(true);
            }
            else if (throws == 4)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(true);
                icon4.SetActive(true);
                icon5.SetActive(false);
            }
            else if (throws == 3)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(true);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }
            else if (throws == 2)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }
            else if (throws == 1)
            {
                icon1.SetActive(true);
                icon2.SetActive(false);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }
            else
            {
                icon1.SetActive(false);
                icon2.SetActive(false);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }
            pointsText.text = "points: " + points.ToString();
            throwsText.text = "Throws left: " + throws.ToString();

            #region ?

            // The same sweep as in dodgeball, but to ±30 (or ±25). The bound is checked before the
            // step, so one frame can overshoot before clamping. A sweep from -30 to 30 takes about
            // 60/13 ≈ 4.6 seconds.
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
            aimLines[currentThrowPoint].localRotation =
                Quaternion.Euler(aimLines[currentThrowPoint].localRotation.eulerAngles.x, currentAimLineRotationAngle, 0);

            #endregion

            // W throws like a hook gesture but logs no exercise event.
            if (!throwCoolDown) 
                if (Input.GetKeyDown(KeyCode.W))
                {
                    MoveBall();
                    throwCoolDown = true;
                }

            // OnGameEnd sets gameEnding, which makes Update return early, so this fires once.
            if (throws <= 0)
            {
                OnGameEnd();
            }
        }
        
        //gesture
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (tutorialShowing) return;
            if (gameEnding) return;
            
            string s = gesture.Name;
            switch (s)
            {
                case "righthook":
                {
                    if (!throwCoolDown)
                    {
                        MoveBall();
                        throwCoolDown = true;
                        // Each accepted throw is recorded as a hook exercise event for its side;
                        // hooks during the cooldown are neither thrown nor logged.
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseBoxingHookRight, "");
                        }
                    }
                    break;
                }
                case "lefthook":
                {
                    if (!throwCoolDown)
                    {
                        MoveBall();
                        throwCoolDown = true;
                        if (GameEventManager.instance != null)
                        {
                            GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseBoxingHookLeft, "");
                        }
                    }
                    break;
                }
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
        private void MoveBall()
        {
            ballRB.isKinematic = false;
            // Impulse magnitude is between 11 and 11.25 along the aim line's forward direction.
            ballRB.AddForce(aimLines[currentThrowPoint].forward * (11 + Random.Range(0f, 0.25f)), ForceMode.Impulse);
            StartCoroutine(ThrowCoolDown());
        }

        private IEnumerator ThrowCoolDown()
        {
            // A realtime two-second wait before throws are accepted again.
            yield return new WaitForSecondsRealtime(2f);
            throwCoolDown = false;
        }

        private IEnumerator DidBallMiss()
        {
            yield return new WaitForSecondsRealtime(2f);
        }

        public void ResetBall()
        {
            // Called by BallReset; it parks the ball at startPos as kinematic until the next
            // throw.
            ball.transform.position = startPos;
            ballRB.isKinematic = true;
            if (targetHit)
            {
                SpawnTarget();
            }
            
        }

        public void SpawnTarget()
        {
            // The target's x is picked between -780.91 and -778.42; y and z are fixed.
            float x = Random.Range(-780.91f, -778.42f);
            target.transform.position = new Vector3(x, 1.49f, -229.82f);
            target.SetActive(true);
        }

        /// <summary>
        /// Called by DestroyTarget after it hides the target; the target reappears one second
        /// later.
        /// </summary>
        public void TargetSpawnDelay()
        {
            StartCoroutine(SpawnTargetDelay());
        }
        public IEnumerator SpawnTargetDelay()
        {
            yield return new WaitForSecondsRealtime(1f);
            SpawnTarget();
        }

        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            // The looping instructions and the close poll run side by side.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();
            
            // Loops every 8 seconds until StartGame's StopAllCoroutines ends it.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_HANDBALL"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_HANDBALL_THROW"));
                AudioController.instance.PlayLocalizedVoice("Handball_Target");
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("InwardThrow");
                yield return new WaitForSecondsRealtime(4.0f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before polling.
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

            // Ends the tutorial loop and poll before the start sequence.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        private IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            // The timer is hidden because this game is limited by throws, not by time.
            minigameCanvas.HideTimer();
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("InwardThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_HANDBALL_THROW"));
            // Gestures and W stay ignored for this scaled one-second delay, because
            // tutorialShowing is cleared only afterwards.
            yield return new WaitForSeconds(1f);
            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        public void OnGameEnd()
        {
            // Set first, so Update and gestures stop while the end screen shows.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // The points reach the callback only if a HandBallManager is in the scene.
            FindObjectOfType<HandBallManager>()?.MinigameEnd(points);
        }
    }
}
