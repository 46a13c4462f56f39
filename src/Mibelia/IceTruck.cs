/*
 * Runs a truck-driving minigame in which body-tracked hand positions steer and power the truck's
 * wheel colliders, while rocks, gems and a finish trigger change stars and hearts until the run
 * ends. Start and ShowTutorial set things up, and the tutorial coroutines keep Update and
 * FixedUpdate idle until StartGame clears tutorialShowing. A start phase then waits for an
 * arm-raise gesture, or, depending on startWithEngine, for a five-second flashing prompt or two
 * seconds of spread arms, and StartEngine switches to driving. Update handles timers, stuck
 * detection and the steering-wheel UI, and FixedUpdate applies steer angle and motor torque.
 * OnGameEnd runs once to add the trailer bonus and hand the result to GameEndScreen.
 */
using System.Collections;
using Dreamteck.Splines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class IceTruck : MonoBehaviour, GestureListener
    {
        [Header("Truck")]
        public float maxSpeed = 5.0f;
        public float moveForce = 5000;
        public float rotationSpeed = 3.5f;
        public bool startWithEngine = true;
        /// <summary>
        /// Minimum distance between the two tracked hand positions for the arms to count as spread.
        /// Below it the truck does not steer and gets only a fifth of the torque.
        /// </summary>
        private float minHandDistance = 1.5f;
        /// <summary>
        /// Seconds of gameTimer after which the pose-driven Update path ends the run as a loss.
        /// </summary>
        private float timeLimit = 65;
        /// <summary>
        /// Divisor for the stars fill bar, so 35 stars shows a half-full bar. Nothing caps stars at
        /// this value.
        /// </summary>
        private int maxStars = 70;
        /// <summary>
        /// Rock hits left. The third hit brings it to zero and ends the run.
        /// </summary>
        private int hearts = 3;
        /// <summary>
        /// True until StartEngine runs. While it is set, Update runs the start prompt instead of
        /// the game timer.
        /// </summary>
        private bool starting = true;
        public SplineComputer trackSpline;

        [Header("UI")]
        public TextMeshProUGUI debugText;
        public TextMeshProUGUI timeText;
        public TextMeshProUGUI notification;
        public TextMeshProUGUI starsText;
        public Image starsFill;
        public UIPlusStarsCounterEffect plusStarsEffect;
        public Image[] heartImages;
        public GameObject fullscreenInstructionsObject;
        public UIExerciseInstruction fullscreenInstructions;
        public UIExerciseInstruction cornerInstructions;
        public Transform cornerPose;

        [Header("Camera")]
        public CameraAnimator camAnimator;

        [Header("Audio")]
        public AudioSource audioSource;
        public AudioClip rockHit;
        public AudioClip starHit;
        public AudioClip truckSound;

        [Header("Objects")]
        public GameObject starParticlePrefab;
        public Rigidbody playerRb;
        public GameObject rockHitParticlePrefab;
        public Rigidbody trailerRb;
        public Transform trailerCenterOfMass;
        public WheelCollider leftFrontWheel, rightFrontWheel;
        public WheelCollider leftBackWheel, rightBackWheel;
        public WheelCollider treilerLeftFrontWheel, trailerRightFrontWheel;

        private PoseNetPoseDecoder poseNet;
        private float timer;
        private int stars;
        /// <summary>
        /// Time counted during the start phase. In spread-arms mode it restarts from zero whenever
        /// the arms come together.
        /// </summary>
        private float startTimer;
        /// <summary>
        /// Seconds since the engine started. It is shown as the on-screen timer and is used for the
        /// time limit and the grace periods.
        /// </summary>
        private float gameTimer;
        /// <summary>
        /// Time spent off the ground in FixedUpdate. It resets whenever the ground ray hits.
        /// </summary>
        private float endTimer;
        /// <summary>
        /// Zero while the arms are spread and counting up while they are too close.
        /// DisplayMiddleHandGuide reads the zero state.
        /// </summary>
        private float armsTimer;
        private float stuckTimer;
        private Vector3 previousPosition;
        /// <summary>
        /// Number of ResetTruck calls so far. Only the first stuck case, or the first
        /// keyboard-airborne case, resets; the next one ends the run.
        /// </summary>
        private int resetCounter;
        /// <summary>
        /// Set by Tutorial and cleared by StartGame. While it is true, Update, FixedUpdate and
        /// gestures do nothing.
        /// </summary>
        private bool tutorialShowing;
        /// <summary>
        /// Set once by OnGameEnd. It blocks repeated end handling and all further driving.
        /// </summary>
        private bool ending;
        private bool engineRunning;
        private bool keyboardMode;
        private float keyboardRotation = 0;
        public float speed = 0;
        /// <summary>
        /// Highest playerRb speed seen in FixedUpdate while the engine runs.
        /// </summary>
        public float highVelocity;

        private Vector3 trailerDistance;

        private UIMinigameCanvas minigameCanvas;

        [Header("Game UI")]
        public Image engineStartFlash;
        public Image topFadeImage;
        public Image wheelImage;
        public Image wheelCenterImage;
        public Image wheelLeftHandIndicator, wheelRightHandIndicator;
        public bool wheelIndicatorsVisible;
        public Image leftHandIndicator, rightHandIndicator;

        private void Start()
        {
            minigameCanvas = UIController.instance.GetMinigameCanvas();

            // A width-to-height ratio of 1 or less means a square or portrait screen, and then the
            // corner pose and instruction panel are halved. For example, 1080x1920 gives 0.5625.
            if (((float)Screen.width / (float)Screen.height) <= 1.0f)
            {
                Vector3 newScale = new Vector3(0.5f, 0.5f, 1.0f);
                cornerPose.localScale = newScale;
                cornerInstructions.transform.parent.localScale = newScale;
            }

            // Both arm-raise gestures are registered whatever startWithEngine is, so
            // OnGestureCompleted can start the engine in either start mode.
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new ArmRaiseLeftGesture());
                GestureManager.instance.RegisterGesture(new ArmRaiseRightGesture());
            }

            // Only the four truck wheels get this force point: the body's centre-of-mass height
            // minus 0.2. For example, a centre of mass at y 0.7 gives 0.5.
            leftFrontWheel.forceAppPointDistance = playerRb.centerOfMass.y - 0.2f;
            rightFrontWheel.forceAppPointDistance = playerRb.centerOfMass.y - 0.2f;
            leftBackWheel.forceAppPointDistance = playerRb.centerOfMass.y - 0.2f;
            rightBackWheel.forceAppPointDistance = playerRb.centerOfMass.y - 0.2f;

            // The trailer body uses the marker transform's local position as its centre of mass.
            if(trailerRb)
            {
                trailerRb.centerOfMass = trailerCenterOfMass.localPosition;
            }

            // The small hand indicators stay invisible until the steering code colours them.
            leftHandIndicator.color = Color.clear;
            rightHandIndicator.color = Color.clear;

            if (startWithEngine)
            {
                notification.text = LocalizationManager.instance.GetText("I_RAISE_HAND_TO_START");
            }
            else
            {
                // In spread-arms mode the flashing engine prompt is not used, so it is hidden and
                // the steering animation is shown from the start.
                notification.text = LocalizationManager.instance.GetText("I_SPREAD_ARMS_TO_START");
                minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Steer");
                minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_STEER_ARMS"));

                engineStartFlash.enabled = false;
                engineStartFlash.gameObject.SetActive(false);
            }

            // These wheel markers are enabled only by the spread-arms start phase, and the in-game
            // marker positioning in Update runs only once they are.
            wheelLeftHandIndicator.enabled = false;
            wheelRightHandIndicator.enabled = false;
            wheelIndicatorsVisible = false;

            trailerDistance = transform.position - trailerRb.transform.position;

            debugText.enabled = false;
        }

        private void Update()
        {
            // While the tutorial is open nothing advances, including the start prompt and the game
            // timer.
            if(tutorialShowing)
            {
                return;
            }

            if (starting)
            {
                if (startWithEngine)
                {
                    startTimer += Time.deltaTime;
                    // Doubling startTimer and truncating it alternates between even and odd every
                    // half second, so the prompt blinks. For example, 0.3 s gives 0 (off) and 0.7
                    // s gives 1 (on).
                    if ((int)(startTimer * 2.0f) % 2 == 0)
                    {
                        engineStartFlash.enabled = false;
                    }
                    else
                    {
                        engineStartFlash.enabled = true;
                    }

                    // After five seconds the engine starts even without a gesture. StartEngine
                    // clears starting, so this runs once.
                    if (startTimer > 5.0f)
                    {
                        StartEngine();
                    }
                }
                else
                {
                    // The spread-arms start waits for a tracked user.
                    if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
                    {
                        return;
                    }

                    if (!wheelRightHandIndicator.enabled)
                    {
                        wheelLeftHandIndicator.enabled = true;
                        wheelRightHandIndicator.enabled = true;
                    }

                    // The local names follow this pairing: rightPos comes from Joints.LeftHand and
                    // leftPos from Joints.RightHand, the same as every other hand read in this
                    // class.
                    Vector3 rightPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
                    Vector3 leftPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();

                    float wheelHeight = 384;
                    float leftWheelPos = -wheelHeight;
                    float rightWheelPos = wheelHeight;

                    // Hand x is scaled by 360 into UI units. Any result beyond 384 either way
                    // snaps to -384 for the left marker and to 384 for the right marker. For
                    // example, x 0.5 gives 180, while x 1.2 gives 432 and becomes -384 on the
                    // left.
                    leftWheelPos = leftPos.x * 360;
                    if (Mathf.Abs(leftWheelPos) > wheelHeight)
                    {
                        leftWheelPos = -wheelHeight;
                    }
                    rightWheelPos = rightPos.x * 360;
                    if (Mathf.Abs(rightWheelPos) > wheelHeight)
                    {
                        rightWheelPos = wheelHeight;
                    }

                    wheelLeftHandIndicator.rectTransform.localPosition = new Vector3(leftWheelPos, 0, 0);
                    wheelRightHandIndicator.rectTransform.localPosition = new Vector3(rightWheelPos, 0, 0);

                    // Hands at least minHandDistance apart turn the markers green and add to
                    // startTimer. Once more than two seconds of unbroken spread have built up, the
                    // engine starts and the markers fade.
                    if ((rightPos - leftPos).magnitude >= minHandDistance)
                    {
                        Color color = Color.green;
                        color.a = 0.75f;
                        wheelLeftHandIndicator.color = color;
                        wheelRightHandIndicator.color = color;
                        startTimer += Time.deltaTime;

                        if (startTimer > 2.0f)
                        {
                            StartEngine();
                            StartCoroutine(FadeMiddleHands());
                        }
                    }
                    else
                    {
                        // Bringing the hands together restarts the two-second count.
                        wheelLeftHandIndicator.color = Color.white;
                        wheelRightHandIndicator.color = Color.white;
                        startTimer = 0;
                    }
                }
            }

            // The game timer and stuck detection run only between engine start and game end.
            if (!starting && !ending)
            {
                gameTimer += Time.deltaTime;

                minigameCanvas.SetTimerText(gameTimer.ToString("0.0"));

                // Moving less than 0.01 since the last frame counts as stopped. After the first 15
                // s, more than 4 s of unbroken stopping resets the truck onto the track once, and
                // a second time ends the run as a loss.
                if ((transform.position - previousPosition).magnitude < 0.01f)
                {
                    if (gameTimer > 15.0f)
                    {
                        stuckTimer += Time.deltaTime;
                        if (stuckTimer > 4.0f)
                        {
                            if (resetCounter == 0)
                            {
                                resetCounter++;
                                ResetTruck();
                                stuckTimer = 0;
                            }
                            else
                            {
                                OnGameEnd(false);
                            }
                        }
                    }
                }
                else
                {
                    stuckTimer = 0;
                }

                // The position is stored every frame, so the stop check compares consecutive
                // frames.
                previousPosition = transform.position;
            }

            // Steering and UI below need a tracked user. Without one, the timers above still run.
            if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
            {
                return;
            }

            if (!keyboardMode && !ending)
            {
                if (GestureManager.instance && GestureManager.instance.poseManager.Pose != null)
                {
                    // Before the engine runs, only the start phase above drives the UI.
                    if (!engineRunning)
                    {
                        return;
                    }

                    // OnGameEnd returns early on repeat calls, so only the first call past the
                    // limit takes effect. The rest of this frame still runs.
                    if (gameTimer > timeLimit)
                    {
                        OnGameEnd(false);
                    }

                    Vector3 rightPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
                    Vector3 leftPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();

                    float distance = (rightPos - leftPos).magnitude;

                    // The small hand indicators sit at -150 and 150 by default. They follow the
                    // hands only while the arms are too close.
                    float wheelSpeed = 150;
                    float leftWheelPos = -wheelSpeed;
                    float rightWheelPos = wheelSpeed;

                    if (distance >= minHandDistance)
                    {
                        // The wheel UI angle is 40 degrees per unit of rightPos.y minus leftPos.y,
                        // clamped to ±80. A difference of 0.5 gives 20, and a difference of 3
                        // gives 120, which is cut to 80. Each frame the images move 10% of the
                        // remaining way to that angle.
                        float rotation = (-rightPos.y + leftPos.y) * -40f;
                        if (rotation > 80)
                        {
                            rotation = 80;
                        }
                        else if (rotation < -80)
                        {
                            rotation = -80;
                        }
                        Color color = Color.green;
                        color.a = 0.75f;
                        wheelImage.rectTransform.localRotation = Quaternion.Lerp(wheelImage.rectTransform.localRotation, Quaternion.Euler(0, 0, rotation), 0.1f);
                        wheelCenterImage.rectTransform.localRotation = Quaternion.Lerp(wheelCenterImage.rectTransform.localRotation, Quaternion.Euler(0, 0, rotation), 0.1f);
                        leftHandIndicator.color = color;
                        rightHandIndicator.color = color;

                        // Zero marks the arms as spread, and DisplayMiddleHandGuide only counts
                        // while it stays zero.
                        armsTimer = 0;
                    }
                    else
                    {
                        Color color = Color.red;
                        color.a = 0.75f;
                        // With the arms too close, the wheel eases back to upright and the
                        // indicators turn red and follow the hands.
                        wheelImage.rectTransform.localRotation = Quaternion.Lerp(wheelImage.rectTransform.localRotation, Quaternion.identity, 0.1f);
                        wheelCenterImage.rectTransform.localRotation = Quaternion.Lerp(wheelCenterImage.rectTransform.localRotation, Quaternion.identity, 0.1f);
                        leftHandIndicator.color = color;
                        rightHandIndicator.color = color;

                        // Hand x is scaled by 140 here. Any value beyond 150 snaps to -150 on the
                        // left and 150 on the right.
                        leftWheelPos = leftPos.x * 140;
                        if (Mathf.Abs(leftWheelPos) > wheelSpeed)
                        {
                            leftWheelPos = -wheelSpeed;
                        }
                        rightWheelPos = rightPos.x * 140;
                        if (Mathf.Abs(rightWheelPos) > wheelSpeed)
                        {
                            rightWheelPos = wheelSpeed;
                        }

                        // After more than a second with the arms too close, a warning shows for 3
                        // s. armsTimer drops to -3, so the next warning needs another 4 s of
                        // closed arms. StopAllCoroutines also cuts off any running fade, guide or
                        // top-fade coroutine before the new ones start.
                        armsTimer += Time.deltaTime;

                        if(armsTimer > 1.0f)
                        {
                            armsTimer = -3.0f;
                            StopAllCoroutines();
                            StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_SPREAD_ARMS"), 3.0f));
                            // The guide starts only when it is not already showing.
                            if (!wheelIndicatorsVisible)
                            {
                                StartCoroutine(DisplayMiddleHandGuide());
                            }
                        }
                    }

                    // Uses the same 360 scale and 384 snapping as the start phase. Since the
                    // markers are enabled only in spread-arms mode, this block never runs in
                    // engine-start mode.
                    if(wheelRightHandIndicator.enabled)
                    {
                        float wheelHeight = 384;
                        float wheelIndicatorsLeftPos = -wheelHeight;
                        float wheelIndicatorsRightPos = wheelHeight;

                        wheelIndicatorsLeftPos = leftPos.x * 360;
                        if (Mathf.Abs(wheelIndicatorsLeftPos) > wheelHeight)
                        {
                            wheelIndicatorsLeftPos = -wheelHeight;
                        }
                        wheelIndicatorsRightPos = rightPos.x * 360;
                        if (Mathf.Abs(wheelIndicatorsRightPos) > wheelHeight)
                        {
                            wheelIndicatorsRightPos = wheelHeight;
                        }

                        wheelLeftHandIndicator.rectTransform.localPosition = new Vector3(wheelIndicatorsLeftPos, 0, 0);
                        wheelRightHandIndicator.rectTransform.localPosition = new Vector3(wheelIndicatorsRightPos, 0, 0);
                    }

                    leftHandIndicator.rectTransform.localPosition = new Vector3(leftWheelPos, 0, 0);
                    rightHandIndicator.rectTransform.localPosition = new Vector3(rightWheelPos, 0, 0);
                }
            }
        }

        private void FixedUpdate()
        {
            // Physics input stops in the tutorial, before engine start and after the end. The
            // wheel colliders keep whatever torque and steer angle they were last given.
            if (tutorialShowing)
            {
                return;
            }

            if (!engineRunning)
            {
                return;
            }

            if (ending)
            {
                return;
            }

            // Peak speed is recorded before the cap below.
            if(playerRb.velocity.magnitude > highVelocity)
                highVelocity = playerRb.velocity.magnitude;

            // Any speed above 12 is halved in a single step, so 14 becomes 7.
            if (playerRb.velocity.magnitude > 12)
            {
                playerRb.velocity = playerRb.velocity * 0.5f;
            }

            if (keyboardMode && !ending)
            {
                // Keyboard driving waits for the first second of game time.
                if (gameTimer < 1.0f)
                {
                    return;
                }

                if (IsGrounded())
                {
                    // Torque shrinks as speed nears maxSpeed and is zero at or above it. With
                    // maxSpeed 5 and speed 3, force is 2, and each wheel gets 2 × 5000 = 10000.
                    float force = maxSpeed - playerRb.velocity.magnitude;
                    if (force < 0)
                    {
                        force = 0;
                    }

                    // The front wheels steer by half the keyboard rotation.
                    leftFrontWheel.steerAngle = keyboardRotation * 0.5f;
                    rightFrontWheel.steerAngle = keyboardRotation * 0.5f;

                    leftFrontWheel.motorTorque = force * moveForce;
                    rightFrontWheel.motorTorque = force * moveForce;
                    leftBackWheel.motorTorque = force * moveForce;
                    rightBackWheel.motorTorque = force * moveForce;

                    endTimer = 0;

                    // Trailer wheels get half the truck wheel torque, and only under two
                    // conditions: the joint still exists (ResetTruck destroys it), and force
                    // exceeds half of maxSpeed, which means speed is below half of maxSpeed.
                    if(trailerRb.transform.GetComponent<ConfigurableJoint>() != null)
                    {
                        if (force > maxSpeed * 0.5f)
                        {
                            treilerLeftFrontWheel.motorTorque = (force * moveForce) * 0.5f;
                            trailerRightFrontWheel.motorTorque = (force * moveForce) * 0.5f;
                        }
                    }
                }
                else
                {
                    // Off the ground for more than five seconds in total since the last grounded
                    // step: the first time resets the truck onto the track, and the next time ends
                    // the run.
                    endTimer += Time.fixedDeltaTime;
                    if (endTimer > 5.0f)
                    {
                        if (resetCounter == 0)
                        {
                            resetCounter++;
                            ResetTruck();
                            endTimer = 0;
                        }
                        else
                        {
                            OnGameEnd(false);
                        }
                    }
                }
            }

            // Pose steering below needs a tracked user.
            if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
            {
                return;
            }

            if (!keyboardMode && !ending)
            {
                if (GestureManager.instance && GestureManager.instance.poseManager.Pose != null)
                {
                    // In engine-start mode, the first three seconds after start take no pose
                    // input.
                    if (startWithEngine && gameTimer < 3)
                    {
                        return;
                    }

                    Vector3 rightPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
                    Vector3 leftPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();

                    float distance = (rightPos - leftPos).magnitude;

                    if (IsGrounded())
                    {
                        if (distance >= minHandDistance)
                        {
                            // The steer angle is rotationSpeed times (leftPos.y minus rightPos.y),
                            // for example 3.5 × 0.4 = 1.4 degrees. It is set only while the arms
                            // are spread, so closed arms keep the last angle.
                            leftFrontWheel.steerAngle = rotationSpeed * (-rightPos.y + leftPos.y);
                            rightFrontWheel.steerAngle = rotationSpeed * (-rightPos.y + leftPos.y);
                        }

                        if (distance >= minHandDistance)
                        {
                            float force = maxSpeed - playerRb.velocity.magnitude;
                            if (force < 0)
                            {
                                force = 0;
                            }

                            leftFrontWheel.motorTorque = force * moveForce;
                            rightFrontWheel.motorTorque = force * moveForce;
                            leftBackWheel.motorTorque = force * moveForce;
                            rightBackWheel.motorTorque = force * moveForce;

                            // Trailer front wheels get half torque below half of maxSpeed. This
                            // path has no joint check, so they are driven whether or not the
                            // trailer is attached.
                            if (force > maxSpeed * 0.5f)
                            {
                                treilerLeftFrontWheel.motorTorque = (force * moveForce) * 0.5f;
                                trailerRightFrontWheel.motorTorque = (force * moveForce) * 0.5f;
                            }
                        }
                        else
                        {
                            // Closed arms keep the truck rolling at a fifth of the usual torque.
                            float force = maxSpeed - playerRb.velocity.magnitude;
                            if (force < 0)
                            {
                                force = 0;
                            }

                            leftFrontWheel.motorTorque = force * moveForce * 0.2f;
                            rightFrontWheel.motorTorque = force * moveForce * 0.2f;
                            leftBackWheel.motorTorque = force * moveForce * 0.2f;
                            rightBackWheel.motorTorque = force * moveForce * 0.2f;
                        }

                        endTimer = 0;
                    }
                    else
                    {
                        // In the pose path, more than five seconds off the ground ends the run
                        // directly, with no ResetTruck attempt.
                        endTimer += Time.fixedDeltaTime;
                        if (endTimer > 5.0f)
                        {
                            OnGameEnd(false);
                        }
                    }
                }
            }
        }

        private void ResetTruck()
        {
            // Finds the point on the track spline nearest the truck, with its position and
            // rotation.
            double t = trackSpline.Project(transform.position);
            SplineResult result = trackSpline.Evaluate(t);
            // Rocks hit by a 12-unit sphere swept upward from that point are deactivated before
            // the truck is placed there.
            RaycastHit[] hits = Physics.SphereCastAll(result.position, 12.0f, Vector3.up);
            for (int i = 0; i < hits.Length; i++)
            {
                if (hits[i].collider.CompareTag("Rock"))
                {
                    hits[i].collider.gameObject.SetActive(false);
                }
            }

            // The trailer joint is removed, so after a reset the trailer stays behind. OnGameEnd
            // then gives the 5-star trailer bonus instead of 20, and the keyboard path stops
            // driving the trailer wheels.
            ConfigurableJoint joint = trailerRb.transform.GetComponent<ConfigurableJoint>();
            if (joint != null)
            {
                joint.connectedBody = null;
                Destroy(joint);
            }

            transform.position = result.position;
            transform.rotation = result.rotation;

            // The truck is lifted 1.688 along its new up axis.
            transform.position = transform.position + (transform.up * 1.688f);
        }

        private void OnGameEnd(bool reachedEnd)
        {
            // Runs only once. Later calls from timers, collisions or triggers return here.
            if (ending)
            {
                return;
            }
            ending = true;

            audioSource.Stop();

            // Reaching the end adds 20 stars with the trailer still attached and 5 without it; a
            // loss adds nothing. For example, 40 stars with an attached trailer gives 60.
            int trailerStars = 0;
            if (!reachedEnd)
            {
                notification.text = LocalizationManager.instance.GetText("I_GAME_OVER");
            }
            else if(trailerRb.transform.GetComponent<ConfigurableJoint>() != null)
            {
                notification.text = LocalizationManager.instance.GetText("I_WELL_DONE");
                trailerStars = 20;
            }
            else
            {
                notification.text = LocalizationManager.instance.GetText("I_WHERE_TRAILER");
                trailerStars = 5;
            }

            if (reachedEnd)
                stars += trailerStars;

            // starsText is not updated here. The end screen and the star effect receive the final
            // total.
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(stars);

            endTimer = 0;

            plusStarsEffect.PlayEffect(stars);

            StartCoroutine(GameEndScreen());
        }

        private IEnumerator GameEndScreen()
        {
            // Checks once per frame until the star effect finishes, then waits one real-time
            // second. It then reports the total to IceTruckManager, if one exists, and closes the
            // canvas.
            WaitForEndOfFrame wait = new WaitForEndOfFrame();
            while(!plusStarsEffect.effectFinished)
            {
                yield return wait;
            }

            yield return new WaitForSecondsRealtime(1.0f);

            IceTruckManager iceTruckManager = FindObjectOfType<IceTruckManager>();
            if (iceTruckManager != null)
            {
                iceTruckManager.MinigameEnd(stars);
            }
            minigameCanvas.DisableCanvas();
        }

        public void StartGame()
        {
            // Stopping all coroutines ends the looping Tutorial and the close checker. Clearing
            // tutorialShowing lets Update and FixedUpdate run.
            StopAllCoroutines();
            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.ShowHearts();
            minigameCanvas.ShowTimer();
        }

        public void ShowTutorial()
        {
            // This can run before Start has fetched the canvas, so the canvas is fetched here if
            // needed.
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StopAllCoroutines();
            minigameCanvas.EnableCanvas();
            // Tutorial sets tutorialShowing before its first yield, so the checker's loop sees it
            // as true.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator TutorialCloseChecker()
        {
            // The first close check waits one frame.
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

        private IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.OpenTutorial();
            minigameCanvas.ShowTutorialExerciseInstruction();
            minigameCanvas.SetTutorialTitle("Ice Truck");

            // Loops until StartGame stops it. One cycle lasts 12 s of real time, or 16 s with the
            // engine-start step.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                if (startWithEngine)
                {
                    fullscreenInstructions.exerciseAnimator.SetTrigger("MenuArmRaise");
                    fullscreenInstructions.exerciseText.text = LocalizationManager.instance.GetText("I_RAISE_ARM_START");
                    yield return new WaitForSecondsRealtime(4.0f);
                }

                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Steer");
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_ROTATE_ARMS"));
                yield return new WaitForSecondsRealtime(4.0f);
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Steer");
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_ROAD_THINGS"));
                yield return new WaitForSecondsRealtime(4.0f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        private bool IsGrounded()
        {
            // Casts 1.5 units along the truck's local down from its origin, against layer 13 only.
            // Debug rays are drawn yellow on a hit and white on a miss.
            int layerMask = 1 << 13;
            float maxDistance = 1.5f;

            RaycastHit hit;
            if (Physics.Raycast(transform.position, transform.TransformDirection(Vector3.down), out hit, maxDistance, layerMask))
            {
                Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.down) * hit.distance, Color.yellow);
                return true;
            }
            else
            {
                Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.down) * maxDistance, Color.white);
                return false;
            }
        }

        private void StartEngine()
        {
            // Reached from the flash timer, the spread-arms timer or a gesture. Clearing starting
            // ends the start phase, and engineRunning blocks any further gesture start.
            engineRunning = true;
            starting = false;
            engineStartFlash.enabled = false;
            engineStartFlash.gameObject.SetActive(false);

            StartCoroutine(MoveTopFade());

            audioSource.clip = truckSound;
            audioSource.Play();

            StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_LETS_GO"), 4.0f));

            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Steer");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_STEER_ARMS"));
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag("Rock"))
            {
                Vector3 direction = Vector3.zero;

                // The push goes along the rock's right axis if its parent's name contains Left,
                // and the opposite way otherwise, as an impulse of 1000. The rock must have a
                // parent.
                if (collision.transform.parent.name.IndexOf("Left") >= 0)
                {
                    direction = collision.transform.right * 1000;
                }
                else
                {
                    direction = (collision.transform.right * -1) * 1000;
                }

                playerRb.AddForce(direction, ForceMode.Impulse);

                GameObject rockHitParticle = Instantiate(rockHitParticlePrefab);
                rockHitParticle.transform.position = collision.GetContact(0).point;
                Destroy(rockHitParticle, 5.0f);

                audioSource.PlayOneShot(rockHit);

                IceTruckObstacle obstacle = collision.gameObject.GetComponent<IceTruckObstacle>();
                if (obstacle != null)
                {
                    obstacle.DestroyObstacle();
                }

                // Each hit costs 3 stars, floored at zero (2 stars becomes 0), and one heart.
                stars -= 3;
                if (stars < 0)
                {
                    stars = 0;
                }
                starsText.text = stars.ToString();
                starsFill.fillAmount = (float)stars / (float)maxStars;

                hearts -= 1;
                minigameCanvas.LoseHeart();
                // The third hit ends the run. Only earlier hits show the warning and the camera
                // side-collision animation.
                if (hearts == 0)
                {
                    OnGameEnd(false);
                }

                if (hearts > 0)
                {
                    StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("F_ROCKS"), 3.0f));
                    camAnimator.SideCollision();
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // A Warning trigger is the finish and ends the run as reached.
            if (other.gameObject.CompareTag("Warning"))
            {
                OnGameEnd(true);
            }

            // Each gem gives 5 stars. Its parent object is deactivated, which hides the gem after
            // it is collected.
            if (other.gameObject.CompareTag("Gem"))
            {
                stars += 5;
                starsText.text = stars.ToString();
                starsFill.fillAmount = (float)stars / (float)maxStars;

                other.transform.parent.gameObject.SetActive(false);

                audioSource.PlayOneShot(starHit);

                GameObject starParticle = Instantiate(starParticlePrefab);
                starParticle.transform.position = other.transform.parent.position;
                Destroy(starParticle, 5.0f);
            }
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Acts only outside the tutorial and before the engine starts. Either arm raise adds
            // 15 stars and starts the engine.
            if(tutorialShowing)
            {
                return;
            }

            if (engineRunning)
            {
                return;
            }

            string gestureName = gesture.Name;
            if (gestureName == "armraiseleft" || gestureName == "armraiseright")
            {
                stars += 15;
                starsText.text = stars.ToString();
                StartEngine();
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            
        }

        private IEnumerator MoveTopFade()
        {
            // Moves the fade image along its own up axis by deltaTime each frame until its local y
            // reaches 1200, then hides it.
            while (topFadeImage.rectTransform.localPosition.y < 1200.0f)
            {
                topFadeImage.rectTransform.Translate(Vector3.up * Time.deltaTime);
                yield return null;
            }

            topFadeImage.gameObject.SetActive(false);
        }

        private IEnumerator ShowNotification(string notification, float duration)
        {
            // The text is cleared unconditionally after the delay, so a notification still running
            // removes whatever text is showing at that moment.
            this.notification.text = notification;
            yield return new WaitForSecondsRealtime(duration);
            this.notification.text = "";
        }

        private IEnumerator FadeMiddleHands()
        {
            if(wheelLeftHandIndicator == null || wheelRightHandIndicator == null)
            {
                yield break;
            }

            // Fades both wheel markers from their current colour to white at 25% alpha over about
            // a second. It then clears wheelIndicatorsVisible so the guide can be shown again.
            float fadeTimer = 0;
            Color startColor = wheelRightHandIndicator.color;
            Color targetColor = Color.white;
            targetColor.a = 0.25f;

            while(fadeTimer < 1.0f)
            {
                Color lerp = Color.Lerp(startColor, targetColor, fadeTimer);
                wheelLeftHandIndicator.color = lerp;
                wheelRightHandIndicator.color = lerp;
                fadeTimer += Time.deltaTime;
                yield return null;
            }

            wheelIndicatorsVisible = false;
        }

        private IEnumerator DisplayMiddleHandGuide()
        {
            // Setting wheelIndicatorsVisible first stops Update from starting a second guide. The
            // fade to white takes half a second because the lerp factor is doubled.
            wheelIndicatorsVisible = true;
            Color startColor = wheelRightHandIndicator.color;
            Color targetColor = Color.white;

            float fadeTimer = 0;
            while (fadeTimer < 0.5f)
            {
                Color lerp = Color.Lerp(startColor, targetColor, fadeTimer * 2.0f);
                wheelLeftHandIndicator.color = lerp;
                wheelRightHandIndicator.color = lerp;
                fadeTimer += Time.deltaTime;
                yield return null;
            }

            wheelLeftHandIndicator.color = Color.white;
            wheelRightHandIndicator.color = Color.white;

            // The guide stays until two seconds' worth of frames have passed with armsTimer at
            // zero, that is, with the arms spread. Then it fades out.
            float centerTimer = 0;
            while(centerTimer < 2.0f)
            {
                if (armsTimer == 0)
                {
                    centerTimer += Time.deltaTime;
                }
                yield return null;
            }

            StartCoroutine(FadeMiddleHands());
        }
    }
}
