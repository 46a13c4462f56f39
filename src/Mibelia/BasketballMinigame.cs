/*
 * Runs a gesture-controlled basketball shooting minigame across a sequence of throw points.
 * ShowTutorial loops instructions until the canvas reports the tutorial closed, then StartGame
 * places the frozen ball and shows the current aim line. While idle, Update swings that aim line
 * back and forth. A completed gesture launches the ball through ThrowBall or HookThrowBall, and
 * StartThrow then switches to the close camera. ResolveThrow scores the shot and then resets for
 * the next ball, pans to the next throw point, or ends the game. The resolvingThrow and
 * tutorialShowing flags gate both Update and gesture handling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class BasketballMinigame : MonoBehaviour, GestureListener
    {
        public GameObject basketball;
        public Transform[] throwPoints;
        public Transform[] aimLines;
        public int ballsForEachThrowPoint;
        public Camera[] mainCams;
        public Camera[] closeCams;
        public TextMeshProUGUI debug;
        public TextMeshProUGUI notification;
        public BasketballIcons basketballIcons;
        /// <summary>
        /// Cached BasketballBall component of the basketball object, set in Start.
        /// </summary>
        private BasketballBall ball;
        /// <summary>
        /// Set true by StartThrow and cleared only when the ball is back at a throw point, so
        /// gestures and aim swinging are blocked in between.
        /// </summary>
        private bool resolvingThrow;
        private bool tutorialShowing;
        private int points;
        private float latestThrowTime;
        /// <summary>
        /// Starts at -1 so the first throw raises it to 0, the icon index ResolveThrow colours for
        /// that ball.
        /// </summary>
        private int ballsThrown = -1;
        /// <summary>
        /// Index of the throw point where straight throws are ignored, the hook prompt is shown,
        /// and the ball sits 0.7 rather than 0.5 below the point.
        /// </summary>
        private int hookThrowPoint = 1;
        PoseNetPoseDecoder poseNet;

        //aimLineMode true
        private bool lineAim = true;
        /// <summary>
        /// Aim-line swing limit in degrees either side of centre; the speed below is in degrees per
        /// second.
        /// </summary>
        private float maxAimLineRotationAngle = 8;
        private float aimLineRotationDirection = 1;
        private float aimLineSpeed = 8;

        UIMinigameCanvas minigameCanvas;
        /// <summary>
        /// Counts down once per throw and is refilled from ballsForEachThrowPoint when a throw
        /// point starts.
        /// </summary>
        private int ballsRemaining;
        /// <summary>
        /// Indexes throwPoints, aimLines, mainCams and closeCams in parallel, so each must have an
        /// entry for every throw point.
        /// </summary>
        private int currentThrowPoint;

        private float currentAimLineRotationAngle = 0;


        // Start is called before the first frame update
        void Start()
        {
            // Registration happens only when a GestureManager exists; OnDestroy undoes it under
            // the same check.
            if(GestureManager.instance)
			{
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new BasketballThrowGesture());
                GestureManager.instance.RegisterGesture(new BasketballLeftHookGesture());
                GestureManager.instance.RegisterGesture(new BasketballRightHookGesture());
            }

            ball = basketball.GetComponent<BasketballBall>();

            // Close cameras stay off so the main camera renders until a throw is under way.
            foreach(Camera cam in closeCams)
			{
                cam.enabled = false;
			}

            ballsRemaining = ballsForEachThrowPoint;

            // All aim lines start hidden; StartGame shows only the current one.
            foreach(Transform lines in aimLines)
			{
                lines.gameObject.SetActive(false);

            }
        }

        void OnDestroy()
        {
			if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new BasketballThrowGesture());
                GestureManager.instance.RemoveGesture(new BasketballLeftHookGesture());
                GestureManager.instance.RemoveGesture(new BasketballRightHookGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        // Update is called once per frame
        void Update()
        {
			if (resolvingThrow)
			{
                return;
			}

			if (tutorialShowing)
			{
                return;
			}

            if(latestThrowTime != 0)
			{
                if(Time.time - latestThrowTime > 10.0f)
				{
                    latestThrowTime = Time.time;
                }
			}

            // The angle moves 8 degrees per second and is clamped and reversed once it passes ±8,
            // so a full sweep from -8 to 8 takes about 2 seconds. Only the Y rotation follows the
            // angle; X keeps its current value and Z is zeroed.
            if (lineAim)
            {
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
                aimLines[currentThrowPoint].localRotation = Quaternion.Euler(aimLines[currentThrowPoint].localRotation.eulerAngles.x, currentAimLineRotationAngle, 0);
            }
        }

        private void ThrowBall()
        {
            // Uses up a ball, then restarts it from the throw point with zero velocity before
            // applying one impulse.
            ballsRemaining--;
            ballsThrown++;
            basketball.transform.position = throwPoints[currentThrowPoint].position;
            ball.ResetBall();
            basketball.GetComponent<Rigidbody>().velocity = Vector3.zero;
            ball.UnFreeze();

            if (lineAim)
            {
				if (currentThrowPoint == 0)
				{
                    // The swing angle becomes a world-X offset on the forward direction. For
                    // example, 5 degrees adds 0.04 at point 0, with an impulse of 9 to 9.25; other
                    // points scale by 0.01 and use exactly 9.
                    basketball.GetComponent<Rigidbody>().AddForce((throwPoints[currentThrowPoint].forward + new Vector3(currentAimLineRotationAngle * 0.008f, 0.0f, 0)) * (9.0f + UnityEngine.Random.Range(0, 0.25f)), ForceMode.Impulse);
				}
				else
				{
                    basketball.GetComponent<Rigidbody>().AddForce((throwPoints[currentThrowPoint].forward + new Vector3(currentAimLineRotationAngle * 0.01f, 0.0f, 0)) * 9.0f, ForceMode.Impulse);
                }
            }
            else
            {
                // Without aim lines, sideways aim is the right hand's horizontal distance from the
                // spine shoulder minus the left hand's. Strength is the base impulse plus 0.085
                // times the throw gesture's progress.
                var x_left_hand_distance = Mathf.Abs(GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.x - GestureManager.instance.poseManager.Pose.joints[(int)Joints.SpineShoulder].position.x);
                var x_right_hand_distance = Mathf.Abs(GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.x - GestureManager.instance.poseManager.Pose.joints[(int)Joints.SpineShoulder].position.x) - x_left_hand_distance;

                var x_max = GestureManager.instance.GetGestureProgress("basketballthrow");

                if (currentThrowPoint == 0)
                {
                    basketball.GetComponent<Rigidbody>().AddForce((throwPoints[currentThrowPoint].forward + new Vector3(x_right_hand_distance * 1.2f, 0.0f, 0)) * (9.0f + x_max * 0.085f), ForceMode.Impulse);
                }
                else
				{
                    basketball.GetComponent<Rigidbody>().AddForce((throwPoints[currentThrowPoint].forward + new Vector3(x_right_hand_distance * 1.22f, 0.0f, 0)) * (8.925f + x_max * 0.085f), ForceMode.Impulse);
                }
            }
            latestThrowTime = Time.time;
            // The throw is timed here, and StartThrow sets resolvingThrow to block further
            // gestures.
            StartCoroutine(StartThrow());
        }

        private void HookThrowBall(string side)
        {
            ballsRemaining--;
            ballsThrown++;
            basketball.transform.position = throwPoints[currentThrowPoint].position;
            ball.ResetBall();
            basketball.GetComponent<Rigidbody>().velocity = Vector3.zero;
            ball.UnFreeze();
            if (lineAim)
            {
                // The hook uses a lighter impulse of 7 with a 0.012 scale on the swing angle.
                basketball.GetComponent<Rigidbody>().AddForce((throwPoints[currentThrowPoint].forward + new Vector3(currentAimLineRotationAngle * 0.012f, 0.0f, 0)) * 7.0f, ForceMode.Impulse);
            }
            else
            {
                var x_distance = 0.0f;
                var x_max = 1.0f;
                // The side selects which arm's shoulder-to-hand offset steers the ball. Any other
                // value leaves the distance at 0 and the progress at 1, giving a straight impulse
                // of 7.055.
                switch (side)
                {
                    case "left":
                        x_distance = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftShoulder].position.x - GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.x;
                        x_max = GestureManager.instance.GetGestureProgress("basketballLeftHook");
                        break;
                    case "right":
                        x_distance = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.x - GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightShoulder].position.x;
                        x_max = GestureManager.instance.GetGestureProgress("basketballRightHook");
                        break;
                    default:
                        break;
                }
                basketball.GetComponent<Rigidbody>().AddForce((throwPoints[currentThrowPoint].forward + new Vector3(x_distance * 0.15f, 0.0f, 0)) * (7.0f + x_max * 0.055f), ForceMode.Impulse);
            }
            latestThrowTime = Time.time;
            StartCoroutine(StartThrow());
        }

        private void SwitchThrowPoint()
        {
            // Balls are refilled before the pan starts; resolvingThrow stays set until the pan
            // finishes.
            ballsRemaining = ballsForEachThrowPoint;
            StartCoroutine(SwitchThrowPointAnimation());
        }

        /// <summary>
        /// Pans the current main camera toward the next one's pose, with t = timer*0.5 reaching 1
        /// after 2 seconds. It then hands rendering to the next camera and restores the moved
        /// camera's original pose. There must be a main camera at currentThrowPoint + 1.
        /// </summary>
        private IEnumerator SwitchThrowPointAnimation()
        {
            closeCams[currentThrowPoint].enabled = false;
            mainCams[currentThrowPoint].enabled = true;

            Transform movingTransform = mainCams[currentThrowPoint].transform;
            Vector3 camStartPosition = mainCams[currentThrowPoint].transform.position;
            Quaternion camStartRotation = mainCams[currentThrowPoint].transform.rotation;
            Vector3 camEndPosition = mainCams[currentThrowPoint + 1].transform.position;
            Quaternion camEndRotation = mainCams[currentThrowPoint + 1].transform.rotation;

            float timer = 0;
            while (timer < 2f)
            {
                movingTransform.position = Vector3.Lerp(camStartPosition, camEndPosition, timer * 0.5f);
                movingTransform.rotation = Quaternion.Lerp(camStartRotation, camEndRotation, timer * 0.5f);
                timer += Time.deltaTime;
                yield return null;
            }

            mainCams[currentThrowPoint].enabled = false;
            aimLines[currentThrowPoint].gameObject.SetActive(false);

            currentThrowPoint++;
            mainCams[currentThrowPoint].enabled = true;
            aimLines[currentThrowPoint].gameObject.SetActive(true);

            movingTransform.position = camStartPosition;
            movingTransform.rotation = camStartRotation;

            yield return null;
            // The hook prompt appears only when arriving at the hook point and a canvas has been
            // fetched.
            if (currentThrowPoint == hookThrowPoint && minigameCanvas)
            {
                minigameCanvas.GetCornerExerciseAnimator().SetTrigger("basketballhook");
                minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_BASKETBALL_ONEARM_HOOKSHOT"));
            }
            
            // Same freeze-and-place step as StartGame and ResolveThrow, after which gestures are
            // accepted again.
            ball.Freeze();
            if (currentThrowPoint != hookThrowPoint)
               ball.transform.position = throwPoints[currentThrowPoint].position - new Vector3(0.0f, 0.5f, 0.0f);
            else
                ball.transform.position = throwPoints[currentThrowPoint].position - new Vector3(0.0f, 0.7f, 0.0f);
            resolvingThrow = false;
        }

        private IEnumerator StartThrow()
        {
            resolvingThrow = true;
            // The aim line hides at once, and the close camera takes over 0.5 s later, when the
            // ball is flagged as in the air.
            aimLines[currentThrowPoint].gameObject.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            closeCams[currentThrowPoint].enabled = true;
            mainCams[currentThrowPoint].enabled = false;
            ball.SetAirValue(true);
        }

        /// <summary>
        /// Adds 10 points for a score and colours the icon for this ball. With 3 balls per point
        /// and 2 points, the third ball at point 0 triggers a switch and the third at point 1 ends
        /// the game; each branch waits 0.5 s first.
        /// </summary>
        public IEnumerator ResolveThrow()
        {
            if (ball.score)
            {
                points += 10;
                basketballIcons.SetIconColor(true, ballsThrown);
            }
            else
            {
                basketballIcons.SetIconColor(false, ballsThrown);
            }

            if (ballsRemaining <= 0)
            {
                if (currentThrowPoint >= throwPoints.Length - 1)
                {
                    yield return new WaitForSeconds(0.5f);
                    OnGameEnd();
                    yield break;
                }

                yield return new WaitForSeconds(0.5f);
                SwitchThrowPoint();
                yield break;
            }

            yield return new WaitForSeconds(0.5f);
            // More balls remain here, so the view returns to the main camera and the ball is reset
            // for another throw.
            closeCams[currentThrowPoint].enabled = false;
            mainCams[currentThrowPoint].enabled = true;
            ball.Freeze();
            if (currentThrowPoint != hookThrowPoint)
                ball.transform.position = throwPoints[currentThrowPoint].position - new Vector3(0.0f, 0.5f, 0.0f);
            else
                ball.transform.position = throwPoints[currentThrowPoint].position - new Vector3(0.0f, 0.7f, 0.0f);
            aimLines[currentThrowPoint].gameObject.SetActive(true);
            resolvingThrow = false;
        }

        private void OnGameEnd()
        {
            // Stops any coroutines still running on this behaviour before the end sequence starts.
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// Shows the end screen with stars from the points, waits 3 s, hides the canvas, and
        /// reports the points to a BasketballManager if one is found. It needs minigameCanvas to
        /// have been fetched by ShowTutorial or StartGame.
        /// </summary>
        private IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            yield return new WaitForSeconds(3f);
            minigameCanvas.DisableCanvas();
            FindObjectOfType<BasketballManager>()?.MinigameEnd(points);
        }

        public void ShowTutorial()
        {
            // The canvas is fetched lazily because UIController may be absent; StartGame repeats
            // this so it can run without the tutorial.
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator TutorialCloseChecker()
        {
            // Skips one frame, then polls every frame while the tutorial shows. StartGame stops
            // all coroutines, including this one and the tutorial loop.
            yield return null;
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    break;
                }
                yield return null;
            }
        }

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();
            // Repeats the instruction, animation and voice every 8 real-time seconds, unaffected
            // by time scale, until StartGame stops it.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("BasketballThrow");

                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_BASKETBALL"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BASKETBALL_THROW"));
                AudioController.instance.PlayLocalizedVoice("Basketball_Throw");

                yield return new WaitForSecondsRealtime(4f);

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        public void StartGame()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            // Clearing the coroutines and tutorialShowing lets Update and gestures take effect
            // from here on.
            StopAllCoroutines();
            tutorialShowing = false;

            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();

            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("BasketballThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_BASKETBALL_THROW"));

            ball.Freeze();
            if (currentThrowPoint != hookThrowPoint)
                ball.transform.position = throwPoints[currentThrowPoint].position - new Vector3(0.0f, 0.5f, 0.0f);
            else
                ball.transform.position = throwPoints[currentThrowPoint].position - new Vector3(0.0f, 0.7f, 0.0f);
            aimLines[currentThrowPoint].gameObject.SetActive(true);
        }

        IEnumerator DelayedTwoHandThrowVoice()
        {
            yield return new WaitForSeconds(0.5f);
            AudioController.instance.PlayLocalizedVoice("Basketball_TwoArmThrow");
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
			// Gestures are ignored mid-throw or during the tutorial. Straight throws are also
			// ignored at the hook point, while hook gestures are accepted at any point.
			if (resolvingThrow)
			{
                return;
			}

			if (tutorialShowing)
			{
                return;
			}

            switch (gesture.Name)
            {
                case "basketballthrow":
                    if (currentThrowPoint == hookThrowPoint) break;
                    ThrowBall();
                    break;
                case "basketballRightHook":
                    HookThrowBall("right");
                    break;
                case "basketballLeftHook":
                    HookThrowBall("left");
                    break;
                default:
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }

        private IEnumerator ShowNotification(string notification, float duration)
        {
            this.notification.text = notification;
            yield return new WaitForSecondsRealtime(duration);
            this.notification.text = "";
        }
    }
}
