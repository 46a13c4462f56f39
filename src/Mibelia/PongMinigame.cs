/*
 * Runs a timed single-player Pong round steered by body pose: the player paddle follows either a
 * sideways lean or how deep the player squats, while the opposing paddle chases the ball. Start
 * sets up the layout, scores and paddle sizes, and in standalone use shows a tutorial that leads
 * into StartGame. StartGame resets the scores, unfreezes the ball, stamps the start time and takes
 * a shoulder reference height once the user is calibrated. Update drives the countdown and shrinks
 * the paddle, FixedUpdate moves both paddles, and the ball reports each exit through BallOutside,
 * which ends the round once time has run out. The final score goes to a PongManager, or in
 * standalone use the round restarts.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Mibelia
{
    public class PongMinigame : MonoBehaviour, GestureListener
    {
        public PongBall pongBall;
        public Transform playerPaddle;
        public Transform enemyPaddle;
        public Transform cameraTransform;
        public AudioListener audioListener;
        public float paddleMoveSpeed = 2;
        public float paddleSize = 3;
        public float enemyPaddleSize = 2;
        public bool paddleSizeChange = true;
        public float paddleEndSize = 2;
        public float currentPaddleSize = 1;
        public TextMeshProUGUI playerPointsText;
        public TextMeshProUGUI enemyPointsText;
        public TextMeshProUGUI timeText;
        public TextMeshProUGUI tutorialText;
        public TextMeshProUGUI debugText;
        public UIExerciseInstruction cornerInstrictions;
        public Transform cornerPose;
        bool leanMode = true;
        float minPaddleX = -3;
        float maxPaddleX = 3;
        readonly float playAreaSize = 9;
        readonly float gameDuration = 60;
        Vector3 neckStartPosition = Vector3.zero;
        public int points;
        public int enemyPoints;
        float gameStartTime;
        float latestModeSwitch;
        PoseNetPoseDecoder poseNet;
        bool gameEnding;
        void Start()
        {
            // An aspect ratio above 1 counts as landscape. Only portrait screens shrink the corner
            // instruction and pose widgets to 75% on x and y, leaving z at 1.
            if (((float)Screen.width / (float)Screen.height) > 1) //Landscape
            {
                //Nothing
            }
            else
            {
                const float s = 0.75f;
                Vector3 scale = new Vector3(s, s, 1);
                cornerInstrictions.transform.localScale = scale;
                cornerPose.localScale = scale;
            }

            // In standalone use the scene starts the pose decoder and recalibrates itself. When
            // another scene hosts it, its audio listener is turned off instead.
            if (standalone)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
                poseNet.LaunchPoseNet();
                GenericPoseManager.instance.Recalibrate();
            }
            else
            {
                audioListener.enabled = false;
            }
            RegisterGestures();
            enemyPointsText.text = "0";
            playerPointsText.text = "0";
            // The ball needs this back-reference so it can report exits through BallOutside.
            pongBall.SetMinigame(this);
            timeText.text = gameDuration.ToString("0.0");
            // Sizes must be set before the first FixedUpdate, because SetPaddleSize also sets the
            // clamp range for the enemy paddle.
            SetPaddleSize();
            if (standalone)
            {
                ShowTutorial();
                UIController.instance.gameObject.SetActive(false);
            }
            // leanMode starts true, so this first toggle puts the game into squat mode with the
            // side-turned camera.
            SwitchMode();
        }
        void OnDestroy()
        {
            UnRegisterGestures();
        }
        void Update()
        {
            // gameStartTime stays 0 until StartGame runs, so the timer and the shrinking paddle
            // stay idle during the tutorial.
            if (gameStartTime != 0)
            {
                float timeLeft = gameDuration - (Time.time - gameStartTime);
                if (timeLeft < 0)
                {
                    timeLeft = 0;
                }
                minigameCanvas.SetTimerText(((int)timeLeft).ToString());

                //Paddle size change
                if (paddleSizeChange)
                {
                    // Interpolates from the end size to the start size by the fraction of time
                    // left. With paddleSize 3, paddleEndSize 2 and 30 of 60 seconds left, t is 0.5
                    // and the paddle is 2.5 wide; once no time is left it stays at the end size.
                    float px = Mathf.Lerp(paddleEndSize, paddleSize, timeLeft / gameDuration);
                    playerPaddle.localScale = new Vector3(px, playerPaddle.localScale.y, playerPaddle.localScale.z);
                    // currentPaddleSize sets the squat-mode travel range in FixedUpdate, so it
                    // must track the visible width.
                    currentPaddleSize = px;
                }
            }
        }
        private void FixedUpdate()
        {
            float playerPaddleX = 0;
            // While no user is tracked, neither paddle moves, the enemy paddle included.
            if (!GenericPoseManager.instance.UserDetected)
            {
                return;
            }
            //Lean mode
            if (leanMode)
            {
                float leftLean = GestureManager.instance.GetGestureProgress("leanright");
                float leanMaxTreshold = 0.5f;
                // Lean progress is clamped to ±0.5 and scaled by 7, giving a target x between −3.5
                // and 3.5.
                playerPaddleX = Mathf.Clamp(leftLean, -leanMaxTreshold, leanMaxTreshold);
                playerPaddleX *= 7;
            }
            else //Squat mode
            {
                Vector3 averageShoulder = GestureManager.instance.poseManager.Pose.GetShoulderAveragePosition();

                // Shoulders dropping below the reference make delta negative. The reference was
                // lowered by 0.05 when it was taken, so standing upright gives a positive delta,
                // which is then clamped to 0.
                float delta = averageShoulder.y - neckStartPosition.y;
                float treshold = 0.35f;
                
                if (delta < -treshold)
                {
                    delta = -treshold;
                }

                if (delta > 0)
                {
                    delta = 0;
                }
                // Maps the clamped range −0.35..0 onto 1..0: a drop of 0.175 gives 0.5, and a full
                // 0.35 squat gives 1.
                delta *= (1 / treshold) * -1;
                debugText.text = $"{neckStartPosition}\n{averageShoulder}\n{neckStartPosition.y - averageShoulder.y}\n{delta.ToString("0.00")}";

                float max = playAreaSize - currentPaddleSize;

                // Centres the travel on zero. With a 3-wide paddle, max is 6, so delta 0 puts the
                // paddle at −3, 0.5 puts it at 0 and 1 puts it at 3.
                playerPaddleX = (delta * max) - (max * 0.5f);
            }


            // Moves 15% of the remaining distance each physics step, which smooths pose jitter
            // instead of snapping to the target.
            playerPaddle.localPosition = new Vector3(Mathf.Lerp(playerPaddle.transform.localPosition.x, playerPaddleX, 0.15f), playerPaddle.transform.localPosition.y, playerPaddle.transform.localPosition.z);

            MoveEnemyPaddle();
        }
        void RegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                // Both gestures are registered whatever the mode; lean mode reads the "leanright"
                // progress directly.
                GestureManager.instance.RegisterGesture(new SquatGesture());
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
            }
        }
        void UnRegisterGestures()
        {
            if (GestureManager.instance)
            {
                // Only the listener is removed; the registered gestures stay with the
                // GestureManager.
                GestureManager.instance.RemoveListener(this);
            }
        }
        void SetPaddleSize()
        {
            playerPaddle.localScale = new Vector3(paddleSize, playerPaddle.localScale.y, playerPaddle.localScale.z);
            currentPaddleSize = paddleSize;
            enemyPaddle.localScale = new Vector3(enemyPaddleSize, enemyPaddle.localScale.y, enemyPaddle.localScale.z);
            // Keeps the enemy paddle inside the 9-wide area. With enemyPaddleSize 2 the limit is
            // 4.5 − 1 = 3.5 on either side.
            maxPaddleX = (playAreaSize * 0.5f) - (enemyPaddleSize * 0.5f);
            minPaddleX = -maxPaddleX;
        }
        void MoveEnemyPaddle()
        {
            // A 0.01 dead zone stops the enemy paddle from jittering when it is already under the
            // ball.
            if (Mathf.Abs(enemyPaddle.position.x - pongBall.transform.position.x) > 0.01f)
            {
                // Speed drops once the gap is under half a unit. With paddleMoveSpeed 2 and a gap
                // of 0.25 the speed is 1; beyond a gap of 0.5 it caps at 2.
                float speed = Mathf.Min(paddleMoveSpeed, Mathf.Abs(enemyPaddle.position.x - pongBall.transform.position.x) * paddleMoveSpeed * 2);
                if (enemyPaddle.position.x < pongBall.transform.position.x)
                {
                    // Movement and the comparison use world x, but the clamp works in local x
                    // against the limits from SetPaddleSize.
                    enemyPaddle.transform.Translate(Vector3.right * speed * Time.fixedDeltaTime, Space.World);

                    if (enemyPaddle.transform.localPosition.x > maxPaddleX)
                    {
                        enemyPaddle.transform.localPosition = new Vector3(maxPaddleX, enemyPaddle.transform.localPosition.y, enemyPaddle.transform.localPosition.z);
                    }
                }
                else
                {
                    enemyPaddle.transform.Translate(Vector3.left * speed * Time.fixedDeltaTime, Space.World);

                    if (enemyPaddle.transform.localPosition.x < minPaddleX)
                    {
                        enemyPaddle.transform.localPosition = new Vector3(minPaddleX, enemyPaddle.transform.localPosition.y, enemyPaddle.transform.localPosition.z);
                    }
                }
            }
        }
        void OnGameEnd()
        {
            gameEnding = true;
            StartCoroutine(GameEnding());
        }
        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            // Each player point is worth 15 and each enemy point costs 3, on top of a base of 15.
            // Two points scored and five conceded gives 15 + 30 − 15 = 30; a negative total is
            // floored at 0.
            int finalPoints = 15 + (points * 15) - enemyPoints * 3;
            if (finalPoints < 0)
            {
                finalPoints = 0;
            }
            minigameCanvas.SetEndStars(finalPoints);
            Debug.Log("Pong end points: " + finalPoints);
            // The end screen stays up for three seconds before the score is handed on or the round
            // restarts.
            yield return new WaitForSeconds(3);
            if (!standalone)
            {
                FindObjectOfType<PongManager>().MinigameEnd(finalPoints);
            }
            else
            {
                StartCoroutine(ResetGame());
            }
        }

        IEnumerator ResetGame()
        {
            yield return new WaitForSeconds(2f);
            pongBall.RestartBall();
            pongBall.gameObject.SetActive(true);
            // Zeroing the reference makes the restarted round take a fresh shoulder height after
            // calibration.
            neckStartPosition = Vector3.zero;
            StartCoroutine(StartGame());
        }
        public void BallOutside(PongBall ball)
        {
            // A ball leaving on the negative-z side is a point for the enemy; leaving on the
            // positive side is a point for the player.
            if (ball.transform.localPosition.z < 0)
            {
                enemyPoints++;
                enemyPointsText.text = enemyPoints.ToString();
            }
            else
            {
                points++;
                playerPointsText.text = points.ToString();
            }
            // The round ends only when a ball exits after the 60 seconds are up, so play runs past
            // the timer until the next point.
            if ((gameDuration - (Time.time - gameStartTime)) < 0)
            {
                ball.gameObject.SetActive(false);
                OnGameEnd();
            }
            else
            {
                ball.ResetBall();
            }
        }
        public void BallHitTrigger()
        {
        }
        void SwitchMode()
        {
            latestModeSwitch = Time.time;
            leanMode = !leanMode;
            if (leanMode)
            {
                // Lean mode looks straight down; squat mode adds a −90° yaw to the same downward
                // view.
                cameraTransform.rotation = Quaternion.Euler(90, 0, 0);
            }
            else
            {
                cameraTransform.rotation = Quaternion.Euler(90, -90, 0);
            }
        }
        bool tutorialShowing;
        public bool standalone;
        UIMinigameCanvas minigameCanvas;
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            tutorialText.text = "";
            // The ball stays frozen until StartGame releases it.
            pongBall.freeze = true;
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator TutorialCloseChecker()
        {
            // Checking starts one frame later, after Tutorial has already set tutorialShowing.
            yield return null;

            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    StartCoroutine(StartGame());
                    break;
                }

                yield return null;
            }
        }

        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();
            // Cycles the three tutorial pages until StartGame's StopAllCoroutines ends the loop.
            // Realtime waits keep the pages cycling whatever the time scale.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle("PONG");
                minigameCanvas.ShowTutorialExerciseForMode(Game.Squat);
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_PONG_CONTROL"));
                yield return new WaitForSecondsRealtime(4);
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_PONG_HIT"));
                yield return new WaitForSecondsRealtime(4);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }
        IEnumerator CalibratePlayer()
        {
            // Waits for detection and then calibration before taking the shoulder reference; a
            // reference that is already non-zero is kept.
            while (!GenericPoseManager.instance.UserDetected)
            {
                yield return null;
            }
            while (!GenericPoseManager.instance.UserCalibrated)
            {
                yield return null;
            }

            if (neckStartPosition == Vector3.zero)
            {
                neckStartPosition = GestureManager.instance.poseManager.Pose.GetShoulderAveragePosition();
                neckStartPosition.y -= 0.05f;
            }
        }
        public IEnumerator StartGame()
        {
            // Stops the tutorial loop and the close checker before the round begins.
            StopAllCoroutines();
            StartCoroutine(CalibratePlayer());
            tutorialShowing = false;
            points = 0;
            enemyPoints = 0;
            enemyPointsText.text = "0";
            playerPointsText.text = "0";
            pongBall.freeze = false;
            // Setting the start time turns on the countdown in Update and the time check in
            // BallOutside.
            gameStartTime = Time.time;
            if (minigameCanvas == null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowCornerExerciseForMode(Game.Squat);

            while (!GenericPoseManager.instance.UserDetected)
            {
                yield return null;
            }
            while (!GenericPoseManager.instance.UserCalibrated)
            {
                yield return null;
            }

            // Takes the squat reference once per round; ResetGame clears it so a restart takes a
            // new one.
            if (neckStartPosition == Vector3.zero)
            {
                neckStartPosition = GestureManager.instance.poseManager.Pose.GetShoulderAveragePosition();
                neckStartPosition.y -= 0.05f;
            }
        }
        #region Gesture
        /// <summary>
        /// Only a gesture named "hug" is handled here, and only by logging.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (gesture.Name == "hug")
            {
                Debug.Log($"Hug start");
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            if (gesture.Name == "hug")
            {
                Debug.Log($"Hug ended");
            }
        }
        #endregion
    }
}
