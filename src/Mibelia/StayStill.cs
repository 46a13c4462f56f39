/*
 * Runs a stand-still minigame. Once a user is detected it shows a freeze prompt and records the
 * primary user's poses during the second half of a five-second countdown. It averages those poses
 * into a reference pose, then for twenty seconds compares each frame's pose with it. Update moves
 * through three phases in turn (starting, running, result display), and the first and last share
 * startTimer. Time spent with every checked joint near its reference becomes a 0–1 multiplier,
 * which OnGameEnd turns into points for StayStillManager, or it resets the game when no manager is
 * found. Joint markers turn red or green and shift to show which joints moved.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia 
{
    public class StayStill : MonoBehaviour, GestureListener
    {
        public TextMeshProUGUI info;
        public GameObject exerciseInstructionsFull;
        public TextMeshProUGUI instructionFullDescription;
        public UIExerciseInstruction instructionFull;
        /// <summary>
        /// Fills from 0 to 1 during the start countdown, then drains from 1 to 0 while the run
        /// lasts.
        /// </summary>
        public Image fillBarFill;

        /// <summary>
        /// Written by CheckMovement on each running frame; true only when none of the eight checked
        /// joints is farther than allowedMove from the reference pose.
        /// </summary>
        public bool standingStill;

        public AudioSource soundSource;
        public AudioClip startSound;
        public AudioClip endSound;
        public GameObject scannerObject;
        public LineRenderer scannerLine;
        /// <summary>
        /// While running, the scanner bounces between world height 0 and this height at 0.333 units
        /// per second and turns about its vertical axis at scannerRotationSpeed degrees per second.
        /// </summary>
        public float scannerMaxHeight = 2;
        public float scannerRotationSpeed = 30;
        private bool scannerMovingUp = true;

        bool starting = true;
        /// <summary>
        /// Seconds in the start phase: the first half only shows the freeze prompt, and the second
        /// half also records calibration poses.
        /// </summary>
        float startDelay = 5;
        /// <summary>
        /// Points awarded are (int)(scoreMaxPoints * scoreMultiplier); the multiplier is replaced
        /// at the end of a run by the still fraction, e.g. 15 still seconds out of 20 gives 0.75
        /// and 60 points.
        /// </summary>
        const int scoreMaxPoints = 80;
        float scoreMultiplier = 0.5f;
        /// <summary>
        /// Length of the running phase in seconds, and also the denominator of the still fraction.
        /// </summary>
        const float targetTime = 20;

        /// <summary>
        /// These renderers are keyed by joint in markers; CheckMovement recolours them and offsets
        /// their first child.
        /// </summary>
        [Header("Movement markers")]
        public Renderer leftKneeMarker;
        public Renderer rightKneeMarker;
        public Renderer leftHipMarker;
        public Renderer rightHipMarker;
        public Renderer leftElbowMarker;
        public Renderer rightElbowMarker;
        public Renderer leftShoulderMarker;
        public Renderer rightShoulderMarker;
        private Dictionary<Joints, Renderer> markers;
        /// <summary>
        /// Largest distance, in pose coordinates, that a joint may sit from its reference before it
        /// counts as moved.
        /// </summary>
        private const float allowedMove = 0.05f;

        private PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Seconds counted during the run while a user is detected and standingStill is true.
        /// </summary>
        private float stillTime = 0;
        string freeze = "NONE";
        string freezeStarting = "NONE";
        string stillPercentage = "NONE";

        public GameObject overlay;
        public GameObject detectionImage;

        private bool freezeVoice;
        private bool startingVoice;

        #region Debug
        [Header("Debug")]
        public GenericPoseData playerStillPose;
        private List<GenericPoseData> calbirationPoses;
        #endregion


        void Start()
        {
            // Registration is paired with the removal in OnDestroy.
            if (GestureManager.instance)
                GestureManager.instance.RegisterListener(this);
            

            calbirationPoses = new List<GenericPoseData>();

            // Only these eight joints get markers; CheckMovement skips marker updates for any
            // joint not in this map.
            markers = new Dictionary<Joints, Renderer>();
            markers.Add(Joints.LeftKnee, leftKneeMarker);
            markers.Add(Joints.RightKnee, rightKneeMarker);
            markers.Add(Joints.LeftHip, leftHipMarker);
            markers.Add(Joints.RightHip, rightHipMarker);
            markers.Add(Joints.LeftElbow, leftElbowMarker);
            markers.Add(Joints.RightElbow, rightElbowMarker);
            markers.Add(Joints.LeftShoulder, leftShoulderMarker);
            markers.Add(Joints.RightShoulder, rightShoulderMarker);

            if (scannerObject)
                scannerObject.SetActive(false);

            info.text = "";
            
            freeze =  LocalizationManager.instance.GetText("I_FREEZE");
            freezeStarting =  freeze + "\n" + LocalizationManager.instance.GetText("I_STARTING");
        }

        void OnDestroy()
        {
            if (GestureManager.instance)
                GestureManager.instance.RemoveListener(this);
        }

        /// <summary>
        /// While instructionsVisible is true, Update returns at once, so every timer pauses for six
        /// real-time seconds that Time.timeScale does not affect.
        /// </summary>
        private IEnumerator ShowGameInstuctionFull()
        {
            instructionsVisible = true;
            exerciseInstructionsFull.SetActive(true);
            yield return new WaitForSecondsRealtime(6);
            exerciseInstructionsFull.SetActive(false);
            instructionsVisible = false;

        }

        bool gameRunning = false;
        bool instructionsVisible = false;

        float startTimer = 0;
        float overallTimer = 0;

        void Update()
        {
            if (instructionsVisible)
                return;

            if (scannerObject && gameRunning)
            {
                if (scannerMovingUp)
                {
                    // Scanner movement is scaled by frame time, so it is independent of frame
                    // rate.
                    scannerObject.transform.Translate(Vector3.up * Time.deltaTime * 0.333f);
                    if (scannerObject.transform.position.y > scannerMaxHeight)
                        scannerMovingUp = false;
                }
                else
                {
                    scannerObject.transform.Translate(-Vector3.up * Time.deltaTime * 0.333f);
                    if (scannerObject.transform.position.y < 0)
                        scannerMovingUp = true;
                }

                scannerObject.transform.Rotate(0, scannerRotationSpeed * Time.deltaTime, 0);

                // Copies the positions of the scanner's first four children into the line, so the
                // scanner needs at least four children and the LineRenderer four positions.
                for (int i = 0; i < 4; i++)
                {
                    scannerLine.SetPosition(i, scannerObject.transform.GetChild(i).position);
                }
            }

            if (starting)
            {

                // The start phase holds its timer and does not advance until a user is tracked.
                if(!GenericPoseManager.instance.UserDetected)
                {
                    return;
                }

                overlay.SetActive(false);
                // Smoothing is raised for play and set back to zero in OnGameEnd.
                MibevikData.Instance.posenetSmoothFactor = 3.0f;

                startTimer += Time.deltaTime;
                fillBarFill.fillAmount = startTimer / startDelay;

                // With startDelay 5: from 0 to 2.5 s only the prompt shows, from 2.5 to 5 s a pose
                // is also recorded each frame, and after 5 s the reference is computed.
                if (startTimer < startDelay * 0.5f)
                {
                    info.text = freeze;

                    if (!freezeVoice && startTimer > 0.2f)
                    {
                        freezeVoice = true;
                    }
                    return;
                }

                else if (startTimer < startDelay)

                {
                    info.text = freezeStarting;
                    // One pose is recorded per frame, so the number of samples depends on the
                    // frame rate.
                    calbirationPoses.Add(GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser]);

                    if (!startingVoice)
                    {
                        startingVoice = true;
                    }
                    return;
                }
                else
                {
                    CalculatePlayerStillPose();
                    starting = false;
                    gameRunning = true;
                    soundSource.PlayOneShot(startSound);
                    // startTimer is reused after the run to time the five-second result display.
                    startTimer = 0;
                    info.text = LocalizationManager.instance.GetText("I_SCANNING") + "...";

                    if (scannerObject)
                        scannerObject.SetActive(true);
                }

            }
            else if (gameRunning)
            {

                overallTimer += Time.deltaTime;
                fillBarFill.fillAmount = 1-overallTimer / targetTime;

                if (overallTimer > targetTime)
                {
                    gameRunning = false;

                    // E.g. 15 s still out of 20 gives 0.75, which is shown as "75.0 %".
                    scoreMultiplier = Mathf.Clamp01(stillTime / targetTime);

                    soundSource.PlayOneShot(endSound);

                    var ps = scannerObject ? scannerObject.transform.GetComponentsInChildren<ParticleSystem>() : null;
                    if (ps != null)
                    {
                        foreach (var particleSystem in ps)
                        {
                            // Stopping emission lets existing particles finish rather than vanish
                            // at once.
                            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                        }
                    }
                    stillPercentage = LocalizationManager.instance.GetText("I_GAME_END") + "\n" + LocalizationManager.instance.GetText("I_STILL_PERCENT") + ": " + (scoreMultiplier * 100f).ToString("0.0") + " %";
                }
                else
                {
                    // CheckMovement runs first, so standingStill reflects this frame before
                    // stillTime is updated.
                    CheckMovement(Time.deltaTime);

                    if (GenericPoseManager.instance.UserDetected)
                        if (standingStill)
                            stillTime += Time.deltaTime;
                }
            }
            else
            {
                // Result phase (neither starting nor running): shows the percentage, then ends the
                // game after five seconds.
                info.text = stillPercentage;

                startTimer += Time.deltaTime;

                if (startTimer > 5)
                {
                    OnGameEnd();
                }

            }
        }

        public void ShowGameInstructions()
        {
            // Stopping the coroutine first means a repeated call restarts the six-second window
            // instead of an earlier coroutine hiding the panel early.
            StopAllCoroutines();
            StartCoroutine(ShowGameInstuctionFull());
        }

        void ResetGame()
        {
            gameRunning = false;

            starting = true;

            startTimer = 0;
            overallTimer = 0;
            stillTime = 0;

            calbirationPoses.Clear();
            // Shows the info panel again, since OnGameEnd hides it.
            info.transform.parent.gameObject.SetActive(true);

            if (scannerObject)
                scannerObject.transform.position = Vector3.zero;
        }

        public void OnGameEnd()
        {
            info.transform.parent.gameObject.SetActive(false);
            MibevikData.Instance.posenetSmoothFactor = 0.0f;

            // Get the minigame manager singleton
            StayStillManager minigameManager = FindObjectOfType<StayStillManager>();

            // With a manager, the score goes to its end callback, which decides what follows;
            // without one, the game restarts locally.
            if (minigameManager)
                minigameManager.MinigameEnd((int)(scoreMaxPoints * scoreMultiplier));
            else
                ResetGame();
        }

        /// <summary>
        /// Averages every value of Joints, not just the eight checked ones, over the calibration
        /// poses; e.g. two samples at x 0.40 and 0.44 give 0.42.
        /// </summary>
        private void CalculatePlayerStillPose()
        {
            playerStillPose = new GenericPoseData();

            //for each joint
            System.Array jointsValues = System.Enum.GetValues(typeof(Joints));
            for (int i = 0; i < jointsValues.Length; i++)
            {

                //calculate avg position of that joint based on the callibration poses
                List<GenericPoseData>.Enumerator enumerator = calbirationPoses.GetEnumerator();
                Vector3 avgPos = Vector3.zero;

                while (enumerator.MoveNext())
                {
                    avgPos += enumerator.Current.joints[(int)jointsValues.GetValue(i)].position.ToVector3();
                }

                // Divides by the sample count, so at least one calibration pose must have been
                // recorded.
                avgPos /= calbirationPoses.Count;

                //assign the avg position to the playerstillpose

                playerStillPose.joints[(int)jointsValues.GetValue(i)].position = new GenericPoseDataPosition(avgPos);
            }
        }

        private void CheckMovement(float deltaTime)
        {
            if (!GenericPoseManager.instance.UserDetected)
            {
                return;
            }

            Joints[] marks = new Joints[] { Joints.LeftElbow, Joints.RightElbow, Joints.LeftShoulder, Joints.RightShoulder, Joints.LeftHip, Joints.RightHip, Joints.LeftKnee, Joints.RightKnee};

            // Set to true when any joint has moved; standingStill receives its negation at the
            // end.
            bool stayStill = false;

            GenericPoseData playerPose = GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser];

            for (int i = 0; i < marks.Length; i++)
            {
                if ((playerPose.joints[(int)marks[i]].position.ToVector3() - playerStillPose.joints[(int)marks[i]].position.ToVector3()).magnitude > allowedMove)
                {
                    stayStill = true;

                    if (markers.ContainsKey(marks[i]))
                    {
                        markers[marks[i]].material.color = Color.red;

                        // The child's local z offset is four times the distance, signed by
                        // horizontal direction: a move of 0.1 toward smaller x gives +0.4, and
                        // toward larger x gives −0.4.
                        if (playerPose.joints[(int)marks[i]].position.ToVector3().x - playerStillPose.joints[(int)marks[i]].position.ToVector3().x < 0)
                            markers[marks[i]].transform.GetChild(0).localPosition = new Vector3(0, 0, (playerPose.joints[(int)marks[i]].position.ToVector3() - playerStillPose.joints[(int)marks[i]].position.ToVector3()).magnitude * 4);
                        else
                            markers[marks[i]].transform.GetChild(0).localPosition = new Vector3(0, 0, -(playerPose.joints[(int)marks[i]].position.ToVector3() - playerStillPose.joints[(int)marks[i]].position.ToVector3()).magnitude * 4);
                    }
                }
                else
                if (markers.ContainsKey(marks[i]))
                {
                    // Within tolerance, the marker turns green and its child is recentred.
                    markers[marks[i]].material.color = Color.green;
                    markers[marks[i]].transform.GetChild(0).localPosition = Vector3.zero;
                }
            }

            standingStill = !stayStill;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {

        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
