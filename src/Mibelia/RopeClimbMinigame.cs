/*
 * Runs a rope-climb arm exercise from pose tracking. Each FixedUpdate reads hand, shoulder and
 * elbow joints and stores hand heights in two 30-slot ring buffers; the drop in height over recent
 * samples sets the rope speed. It also turns each shoulder-to-elbow direction into an arm angle,
 * which SaveArmAngles logs and AnalyzeReps turns into repetitions and peak results. Update scrolls
 * the rope spheres at that speed and ends the game at a repetition target or, with no target, 60
 * seconds after StartGame. OnGameEnd scores one point per repetition and, after the end screen,
 * hands the points to GenericMinigameManager.
 */
using UnityEngine;

namespace Mibelia
{
    public class RopeClimbMinigame : MonoBehaviour, GestureListener, IMinigame, IExerciseCustomisable
    {
        /// <summary>
        /// Readout of shoulder tilt and both arm angles, rewritten every FixedUpdate while a user
        /// is detected; rightHandText carries rope speed and distance, and shoulderImagePivot is
        /// rotated to the shoulder tilt.
        /// </summary>
        public TMPro.TextMeshProUGUI shoulder;
        public TMPro.TextMeshProUGUI rightHandText;
        public Transform shoulderImagePivot;

        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;
        private bool tutorialShowing;
        private bool gameEnding;
        private int points;
        private bool useBothHands = true;
        /// <summary>
        /// Select which arms are recorded and counted. Both start true, and SetExercise narrows
        /// them to one side only when a repetition target and a managed side are given.
        /// </summary>
        bool useLeftHand = true;
        bool useRightHand = true;
        private float gameStartTime;
        /// <summary>
        /// Only applies when repsTarget is 0 or less; with a target the game runs until the target
        /// is reached.
        /// </summary>
        private readonly float gameDuration = 60f;
        /// <summary>
        /// Rope scroll speed in units per second. It is recomputed every FixedUpdate and forced to
        /// 0 when no user is detected, so the rope stops rather than coasting.
        /// </summary>
        private float ropeMoveSpeed = 2f;
        private readonly float pullMultiplier = 1.5f;
        private ExerciseCustom exercise;
        private float latestRightMoveSpeed;
        private float latestLeftMoveSpeed;

        /// <summary>
        /// Arm-angle thresholds on the 0 to 180 scale built in FixedUpdate. Below 50 the arm counts
        /// as down and closes a repetition, and above 60 a sample may become the raise's peak.
        /// Samples between 50 and 60 keep the arm in its raised state without being peak
        /// candidates.
        /// </summary>
        private readonly float armDownAngle = 50f;
        private readonly float recordTreshold = 60f;

        public Transform[] ropeSpheres;

        /// <summary>
        /// Ring buffers of the latest 30 hand heights per side, allocated in Start. Each index
        /// names the next slot to overwrite, so the newest sample sits one slot behind it.
        /// </summary>
        float[] leftHeights;
        float[] rightHeights;
        int leftHeightIndex = 0;
        int rightHeightIndex = 0;
        /// <summary>
        /// Running sum of rope speed times frame time, shown as metres pulled.
        /// </summary>
        float totalRopeMove;
        /// <summary>
        /// Repetitions needed on an enabled side to finish; 0 means the game is timed instead.
        /// </summary>
        int repsTarget = 0;
        int leftReps = 0;
        int rightReps = 0;
        /// <summary>
        /// True from the first raised sample until the next down sample, so each raise counts once
        /// however many frames it spans.
        /// </summary>
        bool leftArmGoingUp = false;
        bool rightArmGoingUp = false;

        /// <summary>
        /// Index of the sample SaveArmAngles has just appended. Whenever both arms are used, both
        /// lists are appended in the same step, so they have equal length and this one index
        /// addresses the same step in each.
        /// </summary>
        private int latestArmAngleIndex;
        /// <summary>
        /// Index of the highest sample above recordTreshold in the current raise, set to -1 when a
        /// raise is closed.
        /// </summary>
        private int latestLeftHighIndex;
        private int latestRightHighIndex;

        private void Awake()
        {
            // Preallocated so the per-step appends do not grow the lists early in a session.
            armAnglesRight = new System.Collections.Generic.List<(float, long)>(7200);
            armAnglesLeft = new System.Collections.Generic.List<(float, long)>(7200);
            rightPeaks = new System.Collections.Generic.List<int>();
            leftPeaks = new System.Collections.Generic.List<int>();
        }

        private void Start()
        {
            // Reuses an assigned decoder, otherwise looks one up; the lookup must succeed because
            // the decoder is launched straight after.
            if (!poseNet)
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            poseNet.LaunchPoseNet(-1);

            // Recalibration is skipped when no pose manager exists.
            GenericPoseManager.instance?.Recalibrate();

            leftHeights = new float[30];
            rightHeights = new float[30];
            // The rope starts still until the first tracked step computes a speed.
            ropeMoveSpeed = 0;
        }

        void OnDestroy()
        {
        }

        private void Update()
        {
            if (tutorialShowing)
                return;

            if (gameEnding)
                return;

            // With a target, either enabled side reaching it ends the game. The left side is
            // checked first, and the return keeps the rope from moving in this frame.
            if (repsTarget > 0)
            {
                if (useLeftHand && leftReps >= repsTarget)
                {
                    OnGameEnd();
                    return;
                }
                else if (useRightHand && rightReps >= repsTarget)
                {
                    OnGameEnd();
                    return;
                }                
            }

            // gameStartTime stays 0 until StartGame, so the timer cannot expire during the
            // tutorial.
            if (gameStartTime != 0 && repsTarget <= 0 && Time.time - gameStartTime > gameDuration)
            {
                OnGameEnd();
            }

            MoveRope();
        }

        private void FixedUpdate()
        {
            if (tutorialShowing || gameEnding)
                return;

            // Without a detected user no samples are stored, so the height buffers and angle lists
            // pause instead of filling with stale joints.
            if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
            {
                ropeMoveSpeed = 0;
                return;
            }

            // Joints.RightHand, RightShoulder and RightElbow feed rightHeights and the right arm
            // angle; the vector read third is the elbow joint.
            UnityEngine.Vector3 leftWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
            UnityEngine.Vector3 leftShoulder = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightShoulder].position.ToVector3();
            UnityEngine.Vector3 leftHip = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightElbow].position.ToVector3();

            rightHeights[rightHeightIndex] = leftWrist.y;
            // Advance the write slot, wrapping at 30.
            rightHeightIndex = (rightHeightIndex + 1) % rightHeights.Length;


            UnityEngine.Vector3 rightWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
            UnityEngine.Vector3 rightShoulder2 = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftShoulder].position.ToVector3();
            UnityEngine.Vector3 rightHip = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftElbow].position.ToVector3();

            leftHeights[leftHeightIndex] = rightWrist.y;
            leftHeightIndex = (leftHeightIndex + 1) % leftHeights.Length;


            // Each call measures its hand's height change over the last five stored samples.
            CalculateRightHandMove();
            CalculateLeftHandMove();

            // The faster-moving hand drives the rope, and negative values from a hand moving the
            // other way are clamped to 0. Example: left 0.10 and right -0.05 give 0.10, which
            // times pullMultiplier 1.5 gives a rope speed of 0.15.
            float speed = 0;
            if (latestLeftMoveSpeed > latestRightMoveSpeed)
                speed = latestLeftMoveSpeed;
            else
                speed = latestRightMoveSpeed;

            if (speed < 0)
                speed = 0;

            ropeMoveSpeed = speed * pullMultiplier;

            // Points from the right shoulder joint to the left shoulder joint. Its negation
            // therefore points outward from the right shoulder, and the line itself points outward
            // from the left one.
            UnityEngine.Vector3 shoulderLine = rightShoulder2 - leftShoulder;

            // RIGHT HAND
            UnityEngine.Vector3 shoulderToHip = leftHip - leftShoulder;

            // Folds the shoulder-to-elbow direction into a 0 to 180 scale. With the arm
            // perpendicular to the shoulder line and the elbow's y below the shoulder's, Angle is
            // 90, which is negated and offset to 0. An elbow level with the shoulder and pointing
            // outward gives Angle 0 and a result of 90. Perpendicular with the elbow's y above the
            // shoulder's gives 90 plus 90, which is 180.
            float rightElbowAngle = UnityEngine.Vector3.Angle(-shoulderLine, shoulderToHip);

            if (leftHip.y < leftShoulder.y)
            {
                rightElbowAngle *= -1;
                rightElbowAngle += 90;
            }
            else
            {
                rightElbowAngle += 90;
            }


            // LEFT HAND
            UnityEngine.Vector3 shoulderToHip2 = rightHip - rightShoulder2;

            // Same mapping for the left arm, using the un-negated shoulder line as its outward
            // direction.
            float leftElbowAngle = UnityEngine.Vector3.Angle(shoulderLine, shoulderToHip2);

            if (rightHip.y < rightShoulder2.y)
            {
                leftElbowAngle *= -1;
                leftElbowAngle += 90;

            }
            else
            {
                leftElbowAngle += 90;
            }

            // Logs both angles and immediately updates the repetition state.
            SaveArmAngles(leftElbowAngle, rightElbowAngle);

            // Tilt of the shoulder line, folded so a line pointing either way reads near 0. For
            // example, 170 becomes -10 and -175 becomes 5.
            float shoulderAngle = Mathf.Atan2(shoulderLine.y, shoulderLine.x) * Mathf.Rad2Deg;
            if (shoulderAngle > 120)
                shoulderAngle -= 180;
            else if (shoulderAngle < -120)
                shoulderAngle += 180;

            shoulder.text = string.Format("Shoulder angle:\n{0:0}\nRight elbow angle:\n{1:0}\nLeft elbow Angle:\n{2:0}", shoulderAngle, rightElbowAngle, leftElbowAngle);
            shoulderImagePivot.localEulerAngles = new UnityEngine.Vector3(0, 0, shoulderAngle);
            rightHandText.text = string.Format("Rope speed:\n{0:0.00}\nRope pulled:\n{1:0.00}m", ropeMoveSpeed, totalRopeMove);
        }

        /// <summary>
        /// Scrolls every rope sphere downward and wraps it back to the top, so a fixed set of
        /// spheres looks like an endless rope. Example: a sphere moved to local y -0.1 is placed at
        /// y 2.9, keeping the overshoot so spacing is preserved; its local x and z are reset to 0.
        /// </summary>
        void MoveRope()
        {
            for (int i = 0; i < ropeSpheres.Length; i++)
            {
                // translate sphere at every frame by its speed * time
                ropeSpheres[i].Translate(Vector3.down * Time.deltaTime * ropeMoveSpeed);

                // if the sphere is below a certain threshold,
                // respawn it above
                if (ropeSpheres[i].localPosition.y < 0)
                    ropeSpheres[i].localPosition = new Vector3(0, 3 + ropeSpheres[i].localPosition.y, 0);
            }

            // Matches the distance the spheres travelled this frame; it is never reset during a
            // session.
            totalRopeMove += Time.deltaTime * ropeMoveSpeed;
        }

        /// <summary>
        /// Sums the last five height differences, which telescopes to the height change over five
        /// samples ending at the newest sample. Example: heights 0.5 then 0.4 five samples
        /// later give 0.1.
        /// </summary>
        void CalculateRightHandMove()
        {
            // The newest sample is one slot behind the write index. Adding the length first keeps
            // the result non-negative, so write index 0 gives 29.
            int index = (rightHeightIndex + rightHeights.Length - 1) % rightHeights.Length;
            float latest = rightHeights[index];
            float moveSum = 0;

            // Steps back five slots, wrapping from 0 to the end of the buffer; until the buffer
            // fills, older slots still hold their initial 0.
            for (int i = 0; i < 5; i++)
            {
                if (index == 0)
                    index = rightHeights.Length - 1;
                else
                    index--;

                moveSum += rightHeights[index] - latest;
                latest = rightHeights[index];
            }

            latestRightMoveSpeed = moveSum;
        }

        /// <summary>
        /// Mirror of CalculateRightHandMove over leftHeights, storing latestLeftMoveSpeed.
        /// </summary>
        void CalculateLeftHandMove()
        {
            int index = (leftHeightIndex + leftHeights.Length - 1) % leftHeights.Length;
            float latest = leftHeights[index];
            float moveSum = 0;

            for (int i = 0; i < 5; i++)
            {
                if (index == 0)
                    index = leftHeights.Length - 1;
                else
                    index--;

                moveSum += leftHeights[index] - latest;
                latest = leftHeights[index];
            }

            latestLeftMoveSpeed = moveSum;
        }

        /// <summary>
        /// Every arm-angle sample of the session, each with the UTC tick count when it was taken.
        /// The lists only grow, and stored peaks are indices into them.
        /// </summary>
        System.Collections.Generic.List<(float, long)> armAnglesRight; // angle, dontetick
        System.Collections.Generic.List<(float, long)> armAnglesLeft; // angle, dontetick
        System.Collections.Generic.List<int> rightPeaks;
        System.Collections.Generic.List<int> leftPeaks;

        /// <summary>
        /// Appends one sample per enabled arm, so a disabled arm's list stays empty and its
        /// analysis branch is skipped.
        /// </summary>
        void SaveArmAngles(float left, float right)
        {
            if (useLeftHand)
            {
                armAnglesLeft.Add((left, System.DateTime.UtcNow.Ticks));
                latestArmAngleIndex = armAnglesLeft.Count - 1;
            }
            if (useRightHand)
            {
                armAnglesRight.Add((right, System.DateTime.UtcNow.Ticks));
                latestArmAngleIndex = armAnglesRight.Count - 1;
            }

            AnalyzeReps();
        }

        /// <summary>
        /// Edge-triggered repetition counter per enabled arm. Example for the left arm with angles
        /// 30, 70, 85, 75, 40: 70 opens the raise and becomes the peak, 85 replaces it, and 75 does
        /// not. Then 40 closes the raise, storing 85 as a RopeClimbLeft result and adding one
        /// repetition.
        /// </summary>
        void AnalyzeReps()
        {
            if (useLeftHand)
            {
                if (armAnglesLeft[latestArmAngleIndex].Item1 < armDownAngle) // arm hangs down, reset
                {
                    if (leftArmGoingUp)
                    {
                        leftArmGoingUp = false;

                        // add max as a highpoint and restart it
                        if (latestLeftHighIndex >= 0)
                        {
                            // The peak index is kept for PrintPeaks, and its angle is recorded as
                            // a result.
                            leftPeaks.Add(latestLeftHighIndex);
                            MibevikData.Instance.AddResult("RopeClimbLeft", armAnglesLeft[latestLeftHighIndex].Item1);
                        }

                        // Clears the peak so the next raise starts its own maximum; the repetition
                        // counts even when no sample passed recordTreshold.
                        latestLeftHighIndex = -1;
                        leftReps++;
                    }
                }
                else // arm up
                {
                    if (!leftArmGoingUp)
                        leftArmGoingUp = true;


                    // save the max or the first time high over the treshold
                    if (armAnglesLeft[latestArmAngleIndex].Item1 > recordTreshold)
                    {
                        if (latestLeftHighIndex == -1)
                        {
                            latestLeftHighIndex = latestArmAngleIndex;
                        }
                        else
                        {
                            if (armAnglesLeft[latestArmAngleIndex].Item1 > armAnglesLeft[latestLeftHighIndex].Item1)
                                latestLeftHighIndex = latestArmAngleIndex;
                        }
                    }
                }
            }


            if (useRightHand)
            {
                // Same state machine for the right arm, reading the same latest index.
                if (armAnglesRight[latestArmAngleIndex].Item1 < armDownAngle) // arm hangs down, reset
                {
                    if (rightArmGoingUp)
                    {
                        rightArmGoingUp = false;

                        // add max as a highpoint and restart it
                        if (latestRightHighIndex >= 0)
                        {
                            rightPeaks.Add(latestRightHighIndex);
                            MibevikData.Instance.AddResult("RopeClimbRight", armAnglesRight[latestRightHighIndex].Item1);
                        }

                        latestRightHighIndex = -1;
                        rightReps++;
                    }
                }
                else // arm up
                {
                    if (!rightArmGoingUp)
                        rightArmGoingUp = true;


                    // save the max or the first time high over the treshold
                    if (armAnglesRight[latestArmAngleIndex].Item1 > recordTreshold)
                    {
                        if (latestRightHighIndex == -1)
                        {
                            latestRightHighIndex = latestArmAngleIndex;
                            return;
                        }
                        else
                        {
                            if (armAnglesRight[latestArmAngleIndex].Item1 > armAnglesRight[latestRightHighIndex].Item1)
                                latestRightHighIndex = latestArmAngleIndex;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rescans the whole recorded history with the same down and peak thresholds and records
        /// each peak, rounded, with its sample's timestamp. A peak is committed at the first down
        /// sample after any raised sample, so a raise still in progress at the end of the lists is
        /// not recorded.
        /// </summary>
        void FindPeaks()
        {
            bool low = true;
            // These local lists shadow the fields, so this pass leaves the live peak lists
            // untouched.
            var rightPeaks = new System.Collections.Generic.List<int>();
            int latestMaxRight = -1;

            for (int i = 0; i < armAnglesRight.Count; i++)
            {
                if (armAnglesRight[i].Item1 < armDownAngle)
                {
                    if (low)
                    {
                        low = false;

                        if (latestMaxRight >= 0)
                            rightPeaks.Add(latestMaxRight);

                        latestMaxRight = -1;
                    }
                }
                else
                {
                    if (!low)
                        low = true;

                    if (armAnglesRight[i].Item1 > recordTreshold)
                    {
                        if (latestMaxRight == -1)
                        {
                            latestMaxRight = i;
                        }
                        else
                        {
                            if (armAnglesRight[i].Item1 > armAnglesRight[latestMaxRight].Item1)
                            {
                                latestMaxRight = i;
                            }
                        }
                    }
                }
            }

            // The same locals are reset and reused for the left-arm pass.
            latestMaxRight = -1;
            low = true;
            var leftPeaks = new System.Collections.Generic.List<int>();

            for (int i = 0; i < armAnglesLeft.Count; i++)
            {
                if (armAnglesLeft[i].Item1 < armDownAngle)
                {
                    if (low)
                    {
                        low = false;

                        if (latestMaxRight >= 0)
                            leftPeaks.Add(latestMaxRight);

                        latestMaxRight = -1;
                    }
                }
                else
                {
                    if (!low)
                        low = true;

                    if (armAnglesLeft[i].Item1 > recordTreshold)
                    {
                        if (latestMaxRight == -1)
                        {
                            latestMaxRight = i;
                        }
                        else
                        {
                            if (armAnglesLeft[i].Item1 > armAnglesLeft[latestMaxRight].Item1)
                            {
                                latestMaxRight = i;
                            }
                        }
                    }
                }
            }


            // Each peak is logged, then stored with its rounded angle and its original tick count.
            Debug.Log("Found right peak amount: " + rightPeaks.Count);
            for (int i = 0; i < rightPeaks.Count; i++)
            {
                Debug.Log(armAnglesRight[rightPeaks[i]].Item1.ToString("0"));

                MibevikData.Instance.AddResult("RopeClimbRight", Mathf.Round(armAnglesRight[rightPeaks[i]].Item1), armAnglesRight[rightPeaks[i]].Item2);
            }
            Debug.Log("Found left peak amount: " + leftPeaks.Count);
            for (int i = 0; i < leftPeaks.Count; i++)
            {
                Debug.Log(armAnglesLeft[leftPeaks[i]].Item1.ToString("0"));

                MibevikData.Instance.AddResult("RopeClimbLeft", Mathf.Round(armAnglesLeft[leftPeaks[i]].Item1), armAnglesLeft[leftPeaks[i]].Item2);
            }
        }

        /// <summary>
        /// Logs the peaks collected live by AnalyzeReps; OnGameEnd calls it.
        /// </summary>
        void PrintPeaks()
        {
            Debug.Log("Found right peak amount: " + rightPeaks.Count);
            for (int i = 0; i < rightPeaks.Count; i++)
            {
                Debug.Log(armAnglesRight[rightPeaks[i]].Item1.ToString("0"));
            }
            Debug.Log("Found left peak amount: " + leftPeaks.Count);
            for (int i = 0; i < leftPeaks.Count; i++)
            {
                Debug.Log(armAnglesLeft[leftPeaks[i]].Item1.ToString("0"));
            }
        }

        /// <summary>
        /// Applies a custom exercise; only a positive repetition count changes anything. That count
        /// sets the target and, when side management is on, restricts counting to the side
        /// MibevikData selects. Otherwise both arms stay active and a warning is logged.
        /// </summary>
        public void SetExercise(ExerciseCustom exercise)
        {
            this.exercise = exercise;
            if (exercise.repetitions > 0)
            {
                repsTarget = exercise.repetitions;
                if (MibevikData.Instance.managePickupSide)
                {
                    if (MibevikData.Instance.trainLeftSide)
                    {
                        useLeftHand = true;
                        useRightHand = false;
                    }
                    else
                    {
                        useLeftHand = false;
                        useRightHand = true;
                    }
                }
                else
                {
                    useBothHands = true;
                    useLeftHand = true;
                    useRightHand = true;
                    Debug.Log("Rope Climb setting repetitions without setting which hand to train!");
                }
            }            
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        /// <summary>
        /// Caches the canvas on first use, then runs the looping tutorial alongside a checker that
        /// starts the game when the player closes it.
        /// </summary>
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Polls once per frame, starting a frame later. Tutorial has already set tutorialShowing
        /// by then, because StartCoroutine runs it up to its first yield.
        /// </summary>
        System.Collections.IEnumerator TutorialCloseChecker()
        {
            yield return null;

            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    // StartGame stops all coroutines, including this one and the endless Tutorial
                    // loop; the yield break ends this step cleanly.
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Alternates the instruction and the raise-hand prompt every 4 real seconds, unaffected by
        /// time scale. The loop never ends on its own; StartGame or OnGameEnd stops it.
        /// </summary>
        System.Collections.IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle("Rope climb");
                minigameCanvas.SetTutorialExplanation("Use your arms to climb the rope");
                yield return new WaitForSecondsRealtime(4);

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        public void StartGame()
        {
            if (minigameCanvas == null && UIController.instance != null)
                minigameCanvas = UIController.instance.GetMinigameCanvas();

            // Stops the tutorial coroutines before play begins.
            StopAllCoroutines();

            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.HidePoseView();
            minigameCanvas.HideCornerExercise();
            // Starts the 60-second clock that Update uses when no repetition target is set.
            gameStartTime = Time.time;
        }

        /// <summary>
        /// Stops only coroutines; tracking and rope movement in FixedUpdate and Update keep
        /// running.
        /// </summary>
        public void StopGame()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Setting gameEnding halts Update and FixedUpdate, so repetition counts are final before
        /// points are taken from them.
        /// </summary>
        void OnGameEnd()
        {
            StopAllCoroutines();
            gameEnding = true;
            PrintPeaks();
            points = leftReps + rightReps;
            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// The end-screen argument depends only on whether any repetition was scored, and the stars
        /// equal the points.
        /// </summary>
        System.Collections.IEnumerator GameEnding()
        {
            if (points > 0)
                minigameCanvas.OpenEndScreen("");
            else
                minigameCanvas.OpenEndScreen(" ");

            minigameCanvas.SetEndStars(points);

            // Scaled wait, so a time scale of 0 holds the end screen.
            yield return new WaitForSeconds(3);

            minigameCanvas.DisableCanvas();
            // Without a GenericMinigameManager on this object, the points are not reported.
            GetComponent<GenericMinigameManager>()?.MinigameEnd(points);
        }
    }
}
