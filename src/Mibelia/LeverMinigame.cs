/*
 * Runs a scrolling-path minigame where the horizontal offset between one tracked arm's elbow and
 * hand steers a player object along a line that moves downward. Start registers with
 * GestureManager, applies arcade or exercise settings through SetExercise and shows a tutorial;
 * closing it calls StartGame. Update then runs a starting phase, where the hand must be held over
 * the elbow before a countdown, and a running phase. The running phase scrolls the line, appends
 * path points, measures how far the player is off the path, and ends on an off-track timeout, on
 * finishing the repetitions, or through GoalReached. Every ending runs GameEnding, which drifts
 * the camera for 4.5 seconds and then reports points in OnGameEnd.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ReadyPlayerMe.Core;


using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Mibelia {
    /// <summary>
    /// Implements GestureListener only so it can register with GestureManager; both callbacks are
    /// empty.
    /// </summary>
    public class LeverMinigame : MonoBehaviour, GestureListener {
        public bool showDebugInfo = true;
        public TextMeshProUGUI debugText;
        public TextMeshProUGUI notificationText;
        public TextMeshProUGUI damageText;
        public Image damageFill;
        public Canvas uiCanvas;
        public UIPlusStarsCounterEffect uiPlusStarsEffect;
        public AudioSource playerAudioSourceOfftrack;
        public AudioSource playerAudioSourceCopter;
        public Sprite tutorialCustomImage;
        public GameObject startLeverView;
        public Image startLeverColorRing;
        public Color startLeverColorCenter;

        public Transform gameCamera;
        public GameObject lineBase;
        public Transform ringsCreated;
        public LineRenderer lineRenderer;
        public LineRenderer lineRendererBack;
        public Transform player;
        public Transform playerModel;
        public Transform leverPivot;
        public Transform leverPivotTutorial;
        public TextMeshProUGUI leverViewAngleText;

        public Renderer backgroundPlaneRenderer;
        public ParticleEmitter offtrackParticle;
        public GameObject trackRingPrefab;
        public GameObject goalRingPrefab;
        public GameObject leverView;

        /// <summary>
        /// Phase flags read by Update: gameStarting stays true until the countdown finishes,
        /// gameRunning is set at that moment, and tutorialShowing makes Update return immediately.
        /// </summary>
        public bool gameStarting = true;
        public bool gameRunning = false;
        public bool tutorialShowing = false;

        /// <summary>
        /// SetExercise overwrites this inspector value; when true, path points are random and
        /// scroll speed grows with elapsed time.
        /// </summary>
        public bool arcadeMode = false;

        /// <summary>
        /// Each repetition spans two path units (out and back), so the run ends once the line has
        /// scrolled (repetitions + 1) * 2 units; 0 disables this ending.
        /// </summary>
        public int repetitions = 15;
        public ExerciseCustom DebugExercise;

        public bool rightArm = true;
        public bool internalRotation = true;
        /// <summary>
        /// Seconds of accumulated off-track time before game over; a value of 0 or less disables
        /// the timeout, and Start then hides the damage bar.
        /// </summary>
        public float offtrackFailTime = 2f;

        public float gameSpeed = 1f;
        /// <summary>
        /// Ramps from 0.1 up to 1 at the start of a run and again after the user was lost, so
        /// scrolling resumes slowly.
        /// </summary>
        private float speedMultiplier = 1f;

        /// <summary>
        /// Horizontal offset of path points from the centre, in pose units; SetAngle derives it
        /// from the exercise angle.
        /// </summary>
        public float pointDistance = 0.45f;
        /// <summary>
        /// After this many seconds the next ring is a goal ring; 0 disables that. In arcade mode it
        /// also scales the acceleration, with 100 used when it is 0.
        /// </summary>
        public float timeLimit = 30f;
        [Range(0.01f, 1f)]
        public float smoothAmount = 0.1f;

        /// <summary>
        /// Newest path point in line-local coordinates; previousAddedPoint1 and previousAddedPoint2
        /// are the points two and three steps behind it, the segment Update interpolates across to
        /// measure the off-track distance.
        /// </summary>
        public Vector3 latestAddedPoint = new Vector3(0f, 2f, 0f);
        public Vector3 previousAddedPoint1 = new Vector3(0f, 0f, 0f);
        public Vector3 previousAddedPoint2 = new Vector3(0f, 0f, 0f);

        private float startTime = 0f;
        private float latestNotificationTime;
        /// <summary>
        /// Adds up over the whole run and never decreases, so the fail timeout counts total rather
        /// than consecutive time off the path.
        /// </summary>
        private float outsideTime = 0f;

        /// <summary>
        /// Also cumulative: time spent centred does not reset when the arm drifts away, so 0.5 s in
        /// total is enough.
        /// </summary>
        private float centerTime = 0f;
        private int points = 0;
        private float startShoulderDistance;

        /// <summary>
        /// Off-track distance thresholds for the feedback text; anything beyond goodDistance counts
        /// toward outsideTime.
        /// </summary>
        private float greatDistance = 0.1f;
        private float goodDistance = 0.24f;
        /// <summary>
        /// Assumed forearm length in pose units, used to turn a horizontal hand offset into an
        /// angle with Asin and back with Sin in GetDistanceForAngle.
        /// </summary>
        private float forearmLength = 0.5f;

        private float countdownTimer = 0f;

        /// <summary>
        /// goalNext makes the next spawned ring a goal ring; goalPlaced then stops any further
        /// rings from spawning.
        /// </summary>
        private bool goalNext;
        private bool goalPlaced;

        /// <summary>
        /// Player x from the previous frame, used to derive the model's turn from its per-frame
        /// movement.
        /// </summary>
        private float previousPosition;

        /// <summary>
        /// Gets one arm angle per running frame; OnGameEnd averages the values.
        /// </summary>
        private List<float> armAngles;

        private ExerciseCustom exercise;

        private UIMinigameCanvas minigameCanvas;
        /// <summary>
        /// Start's SetExercise(null) uses minigameCanvas without a check, so the UIController
        /// instance has to exist by then; ShowTutorial retries the lookup.
        /// </summary>
        private void Awake() {
            if (UIController.instance != null) {
                minigameCanvas = UIController.instance?.GetMinigameCanvas();
            }
        }
        void Start() {
            armAngles = new List<float>();
            RegisterGestures();
            startLeverView.SetActive(true);
            // With the off-track timeout disabled, the damage bar's grandparent object is hidden.
            if (offtrackFailTime <= 0)
                damageFill.transform.parent.parent.gameObject.SetActive(false);

            // Passing null sets arcade mode first; StartGame and GameTutorial reapply whatever
            // exercise is stored by then.
            SetExercise(null);
            ShowTutorial();
        }

        void Update() {
            if (tutorialShowing) {
                return;
            }
            // Without a tracked user the UI is hidden and the off-track sound paused.
            // speedMultiplier drops to 0.1 so scrolling restarts slowly, and the early return
            // keeps the line from moving meanwhile.
            if (!GenericPoseManager.instance.UserDetected) {
                uiCanvas.enabled = false;
                playerAudioSourceOfftrack.Pause();
                speedMultiplier = 0.1f;
                return;
            }
            // While the overlay shadow is active the game is frozen in place, without touching the
            // UI or sounds.
            if (UIController.instance != null && UIController.instance.uiOverlays.overlayShadow.gameObject.activeSelf) {
                return;
            }

            uiCanvas.enabled = true;
            // Both phase blocks can run in one frame: the frame the countdown completes, the
            // running block below executes as well.
            if (GestureManager.instance && GestureManager.instance.poseManager.Pose != null) {
                if (gameStarting) {
                    if (rightArm) {
                        notificationText.text = LocalizationManager.instance.GetText("I_CENTER_RIGHT");
                    } else {
                        notificationText.text = LocalizationManager.instance.GetText("I_CENTER_LEFT");
                    }

                    // shoulderPos is filled from the elbow joint; only the x difference between
                    // elbow and hand is used.
                    Vector3 shoulderPos = Vector3.zero;
                    Vector3 wristPos = Vector3.one;

                    if (rightArm) {
                        shoulderPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightElbow].position.ToVector3();
                        wristPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                    } else {
                        shoulderPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftElbow].position.ToVector3();
                        wristPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
                    }

                    // The arm counts as centred when the hand's x is within 0.025 of the elbow's.
                    if (Mathf.Abs(shoulderPos.x - wristPos.x) < 0.025f) {
                        centerTime += Time.deltaTime;
                        startLeverColorRing.color = startLeverColorCenter;
                    } else {
                        // The ring fades with the offset: Lerp factor offset * 4, so an offset of
                        // 0.125 gives half transparency and 0.25 or more makes it fully clear.
                        startLeverColorRing.color = Color.Lerp(startLeverColorCenter, Color.clear, Mathf.Abs(shoulderPos.x - wristPos.x) * 4);
                    }

                    // After 0.5 s of total centred time a further 1 s countdown runs before the
                    // run begins.
                    if (centerTime > 0.5f) {
                        notificationText.text = LocalizationManager.instance.GetText("I_GET_READY"); ;
                        countdownTimer += Time.deltaTime;
                        // play copter sound
                        if (!playerAudioSourceCopter.isPlaying) {
                            playerAudioSourceCopter.Play();
                        }

                        if (countdownTimer > 1f) {
                            // Pose smoothing is raised for the duration of play; OnGameEnd sets it
                            // back to 0.
                            MibevikData.Instance.posenetSmoothFactor = 4f;
                            gameStarting = false;
                            gameRunning = true;
                            if (UIController.instance != null) {
                                UIController.instance.SetBackgroundActive(false);
                                UIController.instance.GetComponent<Canvas>().enabled = false;
                            }
                            speedMultiplier = 0.1f;
                            // startTime is the reference for elapsed-time points, the arcade
                            // speed-up and timeLimit.
                            startTime = Time.time;
                            startLeverView.SetActive(false);
                        }
                    }

                    if (showDebugInfo) {
                        debugText.text = string.Format(
                            "Centered time: {0}\nLine distance: {1}",
                            centerTime.ToString("0.00"),
                            Mathf.Abs(shoulderPos.x - wristPos.x).ToString("0.00")
                        );
                    } else {
                        debugText.enabled = false;
                    }

                    if (leverPivot != null) {
                        float pointAngle = 0f;
                        // Angle from offset: 0.25 / 0.5 gives sin 0.5, which is 30°. The ratio is
                        // capped just below 1 so Asin stays defined for offsets longer than
                        // forearmLength.
                        float sinValue = Mathf.Abs(shoulderPos.x - wristPos.x) / forearmLength;
                        if (sinValue > 1f)
                            sinValue = 0.9999f;
                        pointAngle = Mathf.Asin(sinValue) * Mathf.Rad2Deg;
                        // The tutorial lever turns by two thirds of the arm angle, for example 20°
                        // for 30°, toward the side the hand is on.
                        leverPivotTutorial.transform.rotation = Quaternion.Euler(0f, 0f, -(shoulderPos.x - wristPos.x) > 0f ? pointAngle * 0.6667f : pointAngle * -0.6667f);
                    }
                }// end of game starting

                if (gameRunning) {
                    Vector3 shoulderDistanceVector, shoulderPos, wristPos;
                    float shoulderDistance, timeToCompleteLine;
                    float differenceCalc;
                    float outsideDistance;
                    float angleModel;
                    float pointAngle, sinValue;

                    // search shoulder distance
                    shoulderDistanceVector = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightShoulder].position.ToVector3() - GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftShoulder].position.ToVector3();
                    shoulderDistance = shoulderDistanceVector.magnitude;

                    wristPos = Vector3.zero;
                    if (rightArm) {
                        GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightShoulder].position.ToVector3();
                        // As in the starting phase, shoulderPos holds the elbow.
                        shoulderPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightElbow].position.ToVector3();
                        wristPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                    } else {
                        GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftShoulder].position.ToVector3();
                        shoulderPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftElbow].position.ToVector3();
                        wristPos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
                    }

                    timeToCompleteLine = timeLimit > 0 ? timeLimit : 100f;
                    // Rises by 0.5 per second, so going from 0.1 to 1 takes 1.8 s.
                    if (speedMultiplier < 1f) {
                        speedMultiplier += Time.deltaTime * 0.5f;
                        if (speedMultiplier > 1f)
                            speedMultiplier = 1f;
                    }
                    if (arcadeMode) {
                        // Arcade speed adds elapsed / timeToCompleteLine * 0.5. With gameSpeed 1,
                        // timeLimit 30 and 30 s elapsed, the line moves 1.5 units per second.
                        lineBase.transform.Translate(Vector3.down * (gameSpeed * speedMultiplier + (Time.time - startTime) / timeToCompleteLine * 0.5f) * Time.deltaTime);
                    } else {
                        lineBase.transform.Translate(Vector3.down * gameSpeed * speedMultiplier * Time.deltaTime);
                    }
                    // The background texture scrolls with the line at 0.75 of its height.
                    backgroundPlaneRenderer.material.mainTextureOffset = new Vector2(0f, lineBase.transform.position.y * 0.75f);

                    // The player moves toward x = hand.x − elbow.x, closing smoothAmount of the
                    // remaining gap each frame; NaN joints leave it where it is.
                    if (!float.IsNaN(shoulderPos.x) && !float.IsNaN(wristPos.x))
                        player.transform.localPosition = Vector3.Lerp(player.transform.localPosition, new Vector3(-(shoulderPos.x - wristPos.x), 0f, 0f), smoothAmount);

                    // Takes the negated fractional part of the line's height. At y = −3.25,
                    // Truncate gives −3, so the fraction is 0.25 and the path x is read a quarter
                    // of the way from previousAddedPoint2 to previousAddedPoint1.
                    differenceCalc = lineBase.transform.position.y - (float)System.Math.Truncate(lineBase.transform.position.y);
                    differenceCalc *= -1;
                    outsideDistance = Mathf.Abs(previousAddedPoint2.x + (previousAddedPoint1.x - previousAddedPoint2.x) * differenceCalc - player.transform.localPosition.x);

                    // The model's yaw eases toward 180° minus 1500 times the per-frame x movement;
                    // moving 0.01 in a frame targets 165°.
                    angleModel = player.transform.localPosition.x - previousPosition;
                    previousPosition = player.transform.localPosition.x;
                    playerModel.transform.localRotation = Quaternion.Euler(0f, Mathf.Lerp(playerModel.transform.localRotation.eulerAngles.y, 180f - angleModel * 1500f, 0.2f), 0f);

                    // "Go" shows for the first 2 s; after that the feedback text refreshes at most
                    // every 0.1 s.
                    if ((Time.time - startTime) < 2f) {
                        notificationText.text = LocalizationManager.instance.GetText("I_LEVER_GO");
                    } else if ((Time.time - latestNotificationTime) > 0.1f) {
                        latestNotificationTime = Time.time;
                        if (outsideDistance < greatDistance) {
                            notificationText.text = LocalizationManager.instance.GetText("I_LEVER_EXCELLENT");
                            if (playerAudioSourceOfftrack.isPlaying) {
                                playerAudioSourceOfftrack.Pause();
                            }
                        } else if (outsideDistance < goodDistance) {
                            notificationText.text = LocalizationManager.instance.GetText("I_LEVER_GOOD");
                            if (playerAudioSourceOfftrack.isPlaying) {
                                playerAudioSourceOfftrack.Pause();
                            }
                        } else {
                            notificationText.text = LocalizationManager.instance.GetText("I_LEVER_OUT");
                            if (!playerAudioSourceOfftrack.isPlaying) {
                                playerAudioSourceOfftrack.Play();
                            }
                        }
                    }

                    // Off-track time accrues only beyond goodDistance. With offtrackFailTime 2 and
                    // outsideTime 0.5, the damage fill shows 0.75.
                    if (outsideDistance > goodDistance) {
                        outsideTime += Time.deltaTime;
                        offtrackParticle.EmitParticles(1, 3);

                        damageFill.fillAmount = (offtrackFailTime - outsideTime) / offtrackFailTime;
                    }
                    if (offtrackFailTime > 0f && outsideTime > offtrackFailTime) {
                        gameRunning = false;
                        // Off-track game over scores two points per second survived, so 12.4 s
                        // gives 24.
                        points = (int)((Time.time - startTime) * 2);
                        notificationText.text = notificationText.text = LocalizationManager.instance.GetText("I_OFFTRACK_GAMEOVER");
                        uiPlusStarsEffect?.PlayEffect(points);
                        StartCoroutine(GameEnding());
                        return;
                    }

                    // Once timeLimit has passed, the next spawned ring becomes the goal ring.
                    if (startTime != 0 && timeLimit > 0 && (Time.time - startTime) > timeLimit && !goalNext) {
                        goalNext = true;
                    }
                    if (repetitions > 0 && -1 * lineBase.transform.position.y > (repetitions + 1) * 2) {
                        gameRunning = false;
                        // Scores two points per repetition minus two per second off track, floored
                        // at 0. With 15 repetitions and 1.6 s off track that is 30 − 3 = 27.
                        points = repetitions * 2 - (int)(outsideTime * 2);
                        if (points < 0)
                            points = 0;
                        // Accuracy is the share of elapsed time spent on track; 3 s off track in
                        // 60 s shows 95.0 %.
                        notificationText.text = LocalizationManager.instance.GetText("I_LEVER_EXERCISE_DONE") + "\n" + LocalizationManager.instance.GetText("I_LEVER_ACCURACY") + " " + ((1f - outsideTime / (Time.time - startTime)) * 100f).ToString("0.0") + " %";
                        uiPlusStarsEffect?.PlayEffect(points);
                        StartCoroutine(GameEnding());
                        return;
                    }

                    if (exercise != null && exercise.repetitions > 0) {
                        _ = ((lineBase.transform.localPosition.y > -2f ? 0 : (int)(((-1 * lineBase.transform.localPosition.y) - 2) / 2)) * 2) - (int)(outsideTime * 2);
                    }

                    // A new point is appended one unit above the newest whenever the newest
                    // point's height on screen falls below 2.
                    if ((lineBase.transform.position.y + latestAddedPoint.y) < 2f) {
                        if (arcadeMode) {
                            // The array is one longer than the current line, GetPositions fills
                            // the existing points, and the last slot takes the new point; indexing
                            // back four requires the line to hold at least three points already.
                            Vector3[] positions = new Vector3[lineRenderer.positionCount + 1];
                            lineRenderer.GetPositions(positions);
                            if (rightArm) {
                                // For the right arm the random x lies in [−pointDistance, 0.5 *
                                // pointDistance], for example [−0.45, 0.225] with 0.45; the left
                                // arm mirrors this.
                                positions[positions.Length - 1] = new Vector3(
                                    -pointDistance + pointDistance * Random.value * 1.5f,
                                    latestAddedPoint.y + 1f,
                                    0f
                                );
                            } else {
                                positions[positions.Length - 1] = new Vector3(
                                    pointDistance - pointDistance * Random.value * 1.5f,
                                    latestAddedPoint.y + 1f,
                                    0f
                                );
                            }
                            latestAddedPoint = positions[positions.Length - 1];
                            previousAddedPoint1 = positions[positions.Length - 3];
                            previousAddedPoint2 = positions[positions.Length - 4];

                            // Only the newest 20 points are kept on the line in arcade mode.
                            if (positions.Length > 20) {
                                var truncated = new Vector3[20];
                                System.Array.Copy(positions, positions.Length - 20, truncated, 0, 20);
                                positions = truncated;
                            }
                            lineRenderer.positionCount = positions.Length;
                            lineRenderer.SetPositions(positions);
                            lineRendererBack.positionCount = positions.Length;
                            lineRendererBack.SetPositions(positions);

                        } else {
                            Vector3[] positions = new Vector3[lineRenderer.positionCount + 1];
                            lineRenderer.GetPositions(positions);
                            if (rightArm) {
                                // Points alternate between the centre and one side, with the side
                                // chosen by arm and rotation direction, so each out-and-back pair
                                // is one repetition.
                                if (internalRotation) {
                                    positions[positions.Length - 1] = new Vector3(
                                        latestAddedPoint.x < 0f ? 0f : -pointDistance,
                                        latestAddedPoint.y + 1f,
                                        0f
                                    );
                                } else {
                                    positions[positions.Length - 1] = new Vector3(
                                        latestAddedPoint.x > 0f ? 0f : pointDistance,
                                        latestAddedPoint.y + 1f,
                                        0f
                                    );
                                }
                            } else {
                                if (internalRotation) {
                                    positions[positions.Length - 1] = new Vector3(
                                        latestAddedPoint.x > 0f ? 0f : pointDistance,
                                        latestAddedPoint.y + 1f,
                                        0f
                                    );
                                } else {
                                    positions[positions.Length - 1] = new Vector3(
                                        latestAddedPoint.x < 0f ? 0f : -pointDistance,
                                        latestAddedPoint.y + 1f,
                                        0f
                                    );
                                }
                            }
                            latestAddedPoint = positions[positions.Length - 1];
                            previousAddedPoint1 = positions[positions.Length - 3];
                            previousAddedPoint2 = positions[positions.Length - 4];

                            // Exercise mode keeps only the newest 6 points.
                            if (positions.Length > 6) {
                                var truncated = new Vector3[6];
                                System.Array.Copy(positions, positions.Length - 6, truncated, 0, 6);
                                positions = truncated;
                            }
                            lineRenderer.positionCount = positions.Length;
                            lineRenderer.SetPositions(positions);
                            lineRendererBack.positionCount = positions.Length;
                            lineRendererBack.SetPositions(positions);

                            // Once the line has moved about two units, each appended point records
                            // the current arm angle as an exercise result, negated when the player
                            // is right of centre.
                            if (exercise != null && lineBase.transform.localPosition.y < -1.9f) {
                                // Just passed
                                float passAngle = 0f;
                                float sin = Mathf.Abs(shoulderPos.x - wristPos.x) / forearmLength;
                                if (sin > 1f)
                                    sin = 0.9999f;
                                if (!float.IsNaN(shoulderPos.x) && !float.IsNaN(wristPos.x))
                                    passAngle = Mathf.Asin(sin) * Mathf.Rad2Deg;
                                if (player.transform.localPosition.x > 0f) {
                                    passAngle *= -1f;
                                }
                                passAngle *= 0.2f;
                                // Rounds to the nearest 5°: 37° becomes 7.4, then 7, then 35.
                                // Math.Round rounds halves to even, so 37.5° gives 40 and 32.5°
                                // gives 30.
                                passAngle = (float)System.Math.Round(passAngle) * 5f;
                                MibevikData.Instance.AddResult(exercise.name, passAngle);
                            }
                        }


                        // need to create next ring
                        if (!goalPlaced) {
                            // Rings are placed at the new point's world height and parented under
                            // ringsCreated. After the goal ring no more rings spawn.
                            if (goalNext) {
                                GameObject ring = Instantiate(goalRingPrefab);
                                ring.transform.position = latestAddedPoint + lineBase.transform.position;
                                ring.transform.parent = ringsCreated;
                                goalPlaced = true;
                                Debug.Log("Goal placed");
                            } else {
                                GameObject ring = Instantiate(trackRingPrefab);
                                ring.transform.position = latestAddedPoint + lineBase.transform.position;
                                ring.transform.parent = ringsCreated;
                            }
                        }
                    }

                    // Same offset-to-angle conversion as in the starting phase. A NaN joint
                    // records 0 for that frame.
                    float armAngle = 0f;
                    float sinValue2 = Mathf.Abs(shoulderPos.x - wristPos.x) / forearmLength;
                    if (sinValue2 > 1f)
                        sinValue2 = 0.9999f;
                    if (!float.IsNaN(shoulderPos.x) && !float.IsNaN(wristPos.x))
                        armAngle = Mathf.Asin(sinValue2) * Mathf.Rad2Deg;
                    armAngles.Add(armAngle);

                    if (leverPivot != null) {
                        // The lever turns by two thirds of the arm angle toward the player's side,
                        // and the text shows the whole degrees.
                        leverPivot.transform.rotation = Quaternion.Euler(0f, 0f, player.transform.localPosition.x > 0f ? armAngle * 0.6667f : armAngle * -0.6667f);
                        leverViewAngleText.text = ((int)armAngle).ToString();
                    }

                    if (showDebugInfo) {
                        debugText.text = string.Format(
                            "Arm angle: {0}\nLine distance: {1}\nOff track time: {2}\nShoulder dst: {3}\nModel rotation: {4}",
                            armAngle.ToString("0.0"),
                            outsideDistance.ToString("0.00"),
                            outsideTime.ToString("0.00"),
                            shoulderDistance.ToString("0.000"),
                            playerModel.transform.localRotation.eulerAngles.y.ToString("0.00")
                        );
                    }
                }// end of game running
            }
        }

        /// <summary>
        /// An exercise with levelHigh above 0 switches to exercise mode: no off-track timeout,
        /// repetitions replace the time limit, and the trained side comes from MibevikData. Null or
        /// levelHigh 0 gives arcade mode with the right arm.
        /// </summary>
        public void SetExercise(ExerciseCustom exercise) {
            if (exercise != null && exercise.levelHigh > 0) {
                arcadeMode = false;
                offtrackFailTime = 0;
                damageFill.transform.parent.parent.gameObject.SetActive(false);
                if (exercise.repetitions > 0) {
                    timeLimit = 0f;
                }
                rightArm = !MibevikData.Instance.trainLeftSide;
                // The direction and repetition count come from the exercise name; a name
                // containing neither word keeps the current values and skips SetAngle.
                if (exercise.name.Contains("Internal")) {
                    internalRotation = true;
                    repetitions = exercise.repetitions;
                    SetAngle(exercise);
                } else if (exercise.name.Contains("External")) {
                    internalRotation = false;
                    repetitions = exercise.repetitions;
                    SetAngle(exercise);
                }
            } else {
                arcadeMode = true;
                rightArm = true;
                minigameCanvas.ShowCornerExerciseForMode(Game.InternalRotation);
                minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_LEVER_CONTROL_COPTER"));
            }
            // Stored last, so StartGame and GameTutorial reapply the same settings.
            this.exercise = exercise;
        }

        /// <summary>
        /// Repeated calls while the tutorial is open do nothing. The tutorial display and the close
        /// check run as two separate coroutines.
        /// </summary>
        public void ShowTutorial() {
            if (tutorialShowing == true) {
                return;
            }
            tutorialShowing = true;

            if (!minigameCanvas) {
                minigameCanvas = UIController.instance?.GetMinigameCanvas();
            }
            minigameCanvas.EnableCanvas();
            StartCoroutine(GameTutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Starts polling one frame after the tutorial opened, and calls StartGame when the player
        /// closes it.
        /// </summary>
        IEnumerator TutorialCloseChecker() {
            yield return null;
            while (tutorialShowing) {
                if (minigameCanvas.PlayerClosedTutorial()) {
                    StartGame();
                    yield break;
                } else {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// In arcade mode the instructions loop forever; only the StopAllCoroutines in StartGame
        /// ends that loop. Otherwise the tutorial closes itself after 3 s.
        /// </summary>
        IEnumerator GameTutorial() {
            minigameCanvas.OpenTutorial();
            minigameCanvas.ShowTutorialExerciseInstruction();
            minigameCanvas.SetTutorialTitle("Helicopter");
            yield return null;
            if (arcadeMode) {
                while (true) {
                    minigameCanvas.ShowTutorialExerciseForMode(Game.InternalRotation);
                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_LEVER_CONTROL_ARMS"));
                    yield return new WaitForSeconds(2f);
                    minigameCanvas.ShowTutorialExerciseForMode(Game.ExternalRotation);
                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_LEVER_CONTROL_ARMS"));
                    yield return new WaitForSeconds(2f);
                    minigameCanvas.ShowTutorialCustomImage(tutorialCustomImage);
                    minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_LEVER_STAY_ON_PATH"));
                    yield return new WaitForSeconds(4f);
                    minigameCanvas.ShowRaiseHandPrompt();
                    yield return new WaitForSecondsRealtime(4f);
                }
            }
            if (internalRotation) {
                minigameCanvas.SetTutorialExplanation("Internal rotation\nKeep body still. Only utilize your shoulder");
                minigameCanvas.ShowTutorialExerciseForMode(Game.InternalRotation);
            } else {
                minigameCanvas.SetTutorialExplanation("External rotation\nKeep body still. Only utilize your shoulder");
                minigameCanvas.ShowTutorialExerciseForMode(Game.ExternalRotation);
            }
            yield return new WaitForSeconds(3f);
            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.HidePoseView();
            yield return null;
            // Reapplies the stored exercise after the game screen opens, as StartGame does.
            SetExercise(exercise);
        }


        /// <summary>
        /// Stopping every coroutine ends both tutorial coroutines, including the endless arcade
        /// loop.
        /// </summary>
        public void StartGame() {
            StopAllCoroutines();
            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.HidePoseView();
            SetExercise(exercise);
        }

        private void OnDestroy() {
            UnregisterGestures();
        }

        private void ResetGame() {
            lineBase.transform.localPosition = Vector3.zero;
            Vector3[] positions = new Vector3[] { Vector3.zero, new Vector3(0f, 1f, 0f), new Vector3(0f, 2f, 0f) };
            previousAddedPoint1 = new Vector3(0f, 1f, 0f);
            previousAddedPoint2 = new Vector3(0f, 0f, 0f);
            latestAddedPoint = new Vector3(0f, 2f, 0f);

            lineRenderer.positionCount = positions.Length;
            lineRenderer.SetPositions(positions);
            lineRendererBack.positionCount = positions.Length;
            lineRendererBack.SetPositions(positions);

            points = 0;
            startTime = 0f;
            outsideTime = 0f;
            centerTime = 0f;
            countdownTimer = 0f;
            startShoulderDistance = 0f;
            player.localPosition = Vector3.zero;
            damageFill.fillAmount = 1f;
            goalNext = false;
            goalPlaced = false;

            foreach (Transform child in ringsCreated.GetComponentsInChildren<Transform>()) {
                Destroy(child.gameObject);
            }

            gameStarting = true;
        }

        /// <summary>
        /// Reaching the goal scores two points per second plus 20, so 40 s gives 100. The end
        /// screen opens right away and both sounds are paused.
        /// </summary>
        public void GoalReached() {
            gameRunning = false;
            points = (int)((Time.time - startTime) * 2);
            points += 20;
            notificationText.text = "";
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            if (playerAudioSourceCopter.isPlaying) {
                playerAudioSourceCopter.Pause();
            }
            if (playerAudioSourceOfftrack.isPlaying) {
                playerAudioSourceOfftrack.Pause();
            }
            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// Moves the camera forward and down for 4.5 s before reporting the result.
        /// </summary>
        IEnumerator GameEnding() {
            float endTimer = 0f;
            while (endTimer < 4.5f) {
                endTimer += Time.deltaTime;
                gameCamera.transform.Translate(gameCamera.transform.forward * Time.deltaTime * 0.2f);
                gameCamera.transform.Translate(gameCamera.transform.up * Time.deltaTime * -0.12f);
                yield return null;
            }
            OnGameEnd();
        }

        /// <summary>
        /// The arm-angle average uses only angles more than 2° above levelLow, drops one maximum
        /// value, and is only logged.
        /// </summary>
        private void OnGameEnd() {
            // call manager that game has ended
            if (exercise != null && armAngles != null && armAngles.Count > 0) {
                List<float> at = new List<float>();
                at = armAngles.Where(r => r > exercise.levelLow + 2).ToList();
                if (at.Count > 1) {
                    at.Remove(at.Max());
                    float avg = at.Average();
                    Debug.Log("Average arm angle: " + avg.ToString("0.0") + ". Number of values: " + at.Count.ToString());
                }
            }
            // Resets the smoothing raised at game start, then passes the points to a LeverManager
            // if one exists.
            MibevikData.Instance.posenetSmoothFactor = 0;
            FindObjectOfType<LeverManager>()?.MinigameEnd(points);
            minigameCanvas.DisableCanvas();
        }

        /// <summary>
        /// levelHigh is rounded up to the next 10° band, up to 80°. For example, 35 uses 40°,
        /// giving pointDistance sin 40° * 0.5 ≈ 0.321 and speed 0.56; higher bands scroll faster.
        /// </summary>
        private void SetAngle(ExerciseCustom exercise) {
            if (exercise.levelHigh <= 10) {
                pointDistance = GetDistanceForAngle(10);
                gameSpeed = 0.5f;
                smoothAmount = 0.25f;
            } else if (exercise.levelHigh <= 20) {
                pointDistance = GetDistanceForAngle(20);
                gameSpeed = 0.52f;
                smoothAmount = 0.25f;
            } else if (exercise.levelHigh <= 30) {
                pointDistance = GetDistanceForAngle(30);
                gameSpeed = 0.54f;
                smoothAmount = 0.27f;
            } else if (exercise.levelHigh <= 40) {
                pointDistance = GetDistanceForAngle(40);
                gameSpeed = 0.56f;
                smoothAmount = 0.27f;
            } else if (exercise.levelHigh <= 50) {
                pointDistance = GetDistanceForAngle(50);
                gameSpeed = 0.58f;
                smoothAmount = 0.3f;
            } else if (exercise.levelHigh <= 60) {
                pointDistance = GetDistanceForAngle(60);
                gameSpeed = 0.62f;
                smoothAmount = 0.3f;
            } else if (exercise.levelHigh <= 70) {
                pointDistance = GetDistanceForAngle(70);
                gameSpeed = 0.66f;
                smoothAmount = 0.3f;
            } else {
                pointDistance = GetDistanceForAngle(80);
                gameSpeed = 0.75f;
                smoothAmount = 0.35f;
            }
            if (pointDistance > forearmLength) {
                pointDistance = forearmLength - 0.1f;
            }
        }

        /// <summary>
        /// Converts degrees to radians and returns the hand's horizontal offset for a forearm
        /// turned that far; 30° gives 0.25, the inverse of the Asin in Update.
        /// </summary>
        private float GetDistanceForAngle(float angle) {
            return Mathf.Sin(angle / Mathf.Rad2Deg) * forearmLength;
        }

        void RegisterGestures() {
            if (GestureManager.instance) {
                GestureManager.instance.RegisterListener(this);
            }
        }

        void UnregisterGestures() {
            if (GestureManager.instance) {
                GestureManager.instance.RemoveListener(this);
            }
        }

        public void OnGestureCompleted(GenericGesture gesture) {
        }

        public void OnGestureEnded(GenericGesture gesture) {
        }
    }
}
