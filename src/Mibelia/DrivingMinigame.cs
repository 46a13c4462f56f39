/*
 * Runs the driving minigame. Start shows a looping tutorial and launches pose tracking, and
 * closing the tutorial calls StartGame, which shows the steering-wheel prompt and sets gamestarted
 * after one second. Update then waits for the tracked hands to be held far enough apart for half a
 * second. That hides the prompt, stamps starttime and sets ishandstrue, so FixedUpdate begins
 * turning the hand height difference into wheel torque and steering. Timer counts gametime down
 * from starttime; when the countdown runs out, or an end collision here or in CollisionCheck
 * occurs, OnGameEnd stops every coroutine and after three seconds passes scoretextint to
 * DrivingMinigameManager.MinigameEnd.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.Networking;
using System.Threading;
using UnityEngine.UI;
using System.Linq;


/// <summary>
/// Main script of the driving minigame.
/// Handles player input of the driving minigame
/// Controls what is shown to the player on the screen (tutorial, start, ending).
/// 
/// The driving minigame code here is mostly copied from the previous version of  the project.
/// -> Some of the features might no be used here (example StartEnginee, startWithEngine, 
/// which refer to situations where engine would start when player would hold their open arm wide)
/// 
/// </summary>
namespace Mibelia
{
    public class DrivingMinigame : MonoBehaviour, GestureListener
    {
        public AudioSource audiosource;
        public AudioClip checkpointsound;
        public GameObject car;
        /// <summary>
        /// Motor torque that FixedUpdate writes to all four wheels on each physics step. Trigger
        /// zones here set it to 100 or 240 (CollisionCheck uses 90 and 170), and GameEnding sets it
        /// to 0 so the car stops being driven.
        /// </summary>
        public float speedd = 170;
        /// <summary>
        /// Multiplier from the hand height difference to the front-wheel steer angle in degrees;
        /// see FixedUpdate for a worked value.
        /// </summary>
        public float speed = 7f;
        private float Rotation;
        private float armsTimer;

        /// <summary>
        /// Length of a round in seconds, counted from starttime rather than from when gamestarted
        /// is set.
        /// </summary>
        [SerializeField]
        private float gametime;

        public Rigidbody rb;

        //Script can be played also with keyboard
        public WheelCollider leftFrontWheel;
        public WheelCollider rightFrontWheel;
        public WheelCollider leftBackWheel;
        public WheelCollider rightBackWheel;

        //The changes in rotation make the steering wheel image in the game rotate when the real steering wheel is moved
        public GameObject steeringwheel;
        /// <summary>
        /// rotation is the latest wheel-image angle computed from hand heights, and oldrotation is
        /// the previous step's value; targetrotation accumulates their differences so the image
        /// follows the hands in increments.
        /// </summary>
        private float rotation;
        private float oldrotation;
        private float targetrotation;


        /// <summary>
        /// Time.time at the moment the hands were first held apart long enough; Timer measures the
        /// round from here.
        /// </summary>
        public float starttime;
        public bool gamestarting;
        public bool gamestarted;
        public bool gameended;
        public bool starting = true;

        public UIMinigameCanvas minigamecanvas;
        /// <summary>
        /// Score in points; each checkpoint adds 10 after the notification's 2.5 s wait, and the
        /// total goes to SetEndStars and MinigameEnd.
        /// </summary>
        public int scoretextint;
        private PoseNetPoseDecoder posenet;

        //Notifaction that shows if points are added
        public TextMeshProUGUI notification;

        //These are from previous version of the game and not needed here
        public bool customerrighthandOK;
        public bool customerlefthandOK;
        public bool callgameend;


        public UnityEngine.UI.Image wheelRightHandIndicator;
        public UnityEngine.UI.Image wheelLeftHandIndicator;
        public GameObject wheelCenterImage;

        public bool StartEnginee;
        public bool startWithEngine;
        private float startTimer;

        public bool wheelIndicatorsVisible;

        public bool ishandstrue;
        //Distance of player's hands always needs bigger
        private float minHandDistance = 1.3f;
        private void Awake()
        {
            // Stays hidden until StartGameDelayed shows it. While it is active, Update reads the
            // hands for the start gesture; while it is inactive, Timer may run.
            wheelCenterImage.SetActive(false);
        }
        /// <summary>
        /// callgameend is re-armed here so Timer can end the round once. ShowTutorial runs before
        /// the canvas lookup below but does the same lookup itself, so the tutorial still gets a
        /// canvas.
        /// </summary>
        void Start()
        {
            callgameend = true;
            audiosource = GetComponent<AudioSource>();

            notification.enabled = false;

            if (!posenet) posenet = FindObjectOfType<PoseNetPoseDecoder>();

            ShowTutorial();

            posenet.LaunchPoseNet(-1);

            GenericPoseManager.instance?.Recalibrate();
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            customerlefthandOK = true;
            customerrighthandOK = true;
        }
        /// <summary>
        /// Runs only after the start gesture (ishandstrue) and while the tutorial is closed. On
        /// each physics step it reads both hand joints, sets every wheel's motorTorque to speedd
        /// and steers the front wheels by how much higher one hand is than the other.
        /// </summary>
        void FixedUpdate()
        {

            if (!tutorialshowing && ishandstrue)
            {
                Vector3 handlocationRight = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                Vector3 handlocationLeft = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();

                oldrotation = rotation;

                float distance = (handlocationRight - handlocationLeft).magnitude;

                //Affects the steering and rotation image
                rotation = (-handlocationRight.y + handlocationLeft.y) * -40;
                // Adds this step's change in rotation to targetrotation. Example: rotation going
                // from -4 to -12 makes targetrotation drop by 8, turning the wheel image 8 degrees
                // further.
                targetrotation -= (oldrotation - rotation);
                steeringwheel.transform.localRotation = Quaternion.Euler(0, 0, targetrotation);

                //Affects the steering and rotation of the car 
                leftFrontWheel.motorTorque = speedd;
                rightFrontWheel.motorTorque = speedd;
                leftBackWheel.motorTorque = speedd;
                rightBackWheel.motorTorque = speedd;
                // The steer angle is speed times (left hand y minus right hand y). Example: left
                // at 0.5 and right at 0.2 give 7 × 0.3 = 2.1 degrees, while the wheel image angle
                // for the same hands is -12.
                leftFrontWheel.steerAngle = speed * (-handlocationRight.y + handlocationLeft.y);
                rightFrontWheel.steerAngle = speed * (-handlocationRight.y + handlocationLeft.y);

                // Make car go left or right when using the A and D keys (for testing) 
                if (Input.GetKey(KeyCode.A)) { leftFrontWheel.steerAngle = -25f; }
                // The A and D keys override pose steering on the left front wheel only, at a fixed
                // ±25 degrees.
                if (Input.GetKey(KeyCode.D)) { leftFrontWheel.steerAngle = 25f; }
            }
        }
        // Update is called once per frame
        void Update()
        {
            //Calls time that player has been driving
            if (gamestarted == true && wheelCenterImage.activeSelf == false)
            {
                // The countdown runs only once the start prompt is hidden and gamestarted is set,
                // so time spent before the hand gesture does not count.
                Timer();
            }
            //PoseNet steering functions are after the game has started and the player has raised the hands
            
            if (wheelCenterImage.activeSelf == true)
            {
                // Without a detected user nothing updates this frame, and startTimer keeps its
                // value rather than resetting.
                if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
                    return;

                Vector3 handlocationRight = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                Vector3 handlocationLeft = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();

                //Indicators of where the player's hands are located
                float x = 320f;
                float lowerClamp = -x;
                float upperClamp = x;

                // Hand x is scaled by 360 to indicator pixels. Any value beyond ±320 snaps to -320
                // for the left hand and +320 for the right, whatever its sign; for example, a left
                // x of 1.0 gives 360 and so -320.
                lowerClamp = handlocationLeft.x * 360;
                if (Mathf.Abs(lowerClamp) > x)
                    lowerClamp = -x;
                upperClamp = handlocationRight.x * 360;
                if (Mathf.Abs(upperClamp) > x)
                    upperClamp = x;

                wheelLeftHandIndicator.rectTransform.localPosition = new Vector3(lowerClamp, 0, 0);
                wheelRightHandIndicator.rectTransform.localPosition = new Vector3(upperClamp, 0, 0);

                float distance = (handlocationRight - handlocationLeft).magnitude;

                // The hands must be at least minHandDistance apart; the indicators turn
                // translucent green while this holds.
                if (distance >= minHandDistance)
                {
                    Color col = Color.green;

                    col.a = 0.75f;
                    wheelLeftHandIndicator.color = col;
                    wheelRightHandIndicator.color = col;

                    // startTimer accumulates frame time while the hands stay apart and is cleared
                    // as soon as they come closer, so the pose must be held continuously.
                    startTimer += Time.deltaTime;

                    // After more than 0.5 s the round begins. Hiding wheelCenterImage stops this
                    // block from running again and lets Timer start, ishandstrue enables driving
                    // in FixedUpdate, and starttime anchors the countdown.
                    if (startTimer > 0.5f)
                    {
                        StartEngine();
                        StartCoroutine(FadeMiddleHands());
                        ishandstrue = true;
                        wheelCenterImage.SetActive(false);
                        starttime = Time.time;
                    }

                }
                else
                {
                    wheelLeftHandIndicator.color = Color.white;
                    wheelRightHandIndicator.color = Color.white;
                    startTimer = 0;
                }
            }
        }

        void StartEngine()
        {
            float time = 0;
            notification.text = ("MENNÄÄN!").ToString();
            while (time < 10)
            {
                notification.enabled = true;
                time += Time.deltaTime;
            }
            notification.enabled = false;
        }

        /// <summary>
        /// Fades both hand indicators from their current color toward white at 25% alpha over about
        /// one second of game time, one step per frame.
        /// </summary>
        IEnumerator FadeMiddleHands()
        {
            if (wheelLeftHandIndicator == null || wheelRightHandIndicator == null)
                yield break;

            float fadeTimer = 0;
            Color originalColor = wheelRightHandIndicator.color;
            Color startColor = wheelRightHandIndicator.color;
            Color targetColor = Color.white;
            targetColor.a = 0.25f;
            while (fadeTimer < 1)
            {
                Color currentColor = Color.Lerp(startColor, targetColor, fadeTimer);

                wheelLeftHandIndicator.color = currentColor;
                wheelRightHandIndicator.color = currentColor;

                fadeTimer += Time.deltaTime;
                yield return null;
            }
            wheelIndicatorsVisible = false;
        }

        //Tells if player has hit the end wall
        private void OnCollisionEnter(Collision collision)
        {
         
            // Either end tag opens the end screen and starts OnGameEnd; CollisionCheck handles the
            // same tags plus Obstacle.
            if (collision.gameObject.tag == "GameEndCollision")
            {  
                gameended = true;
                minigamecanvas.OpenEndScreen("");
                OnGameEnd();
            }
            if (collision.gameObject.tag == "EndGame")
            { 
                gameended = true;
                minigamecanvas.OpenEndScreen("");
                OnGameEnd();
            }
        }
       
        //Adds points to player's score if driving through checkpoint(also triggers notification) and 
        //makes the car drive faster or slower when triggering certain points in the driving range
        private void OnTriggerEnter(Collider other)
        {

            // At a checkpoint the notification and sound play now, and the 10 points are added
            // after the notification coroutine's wait.
            if (other.gameObject.tag == "AddPoint")
            {
                StartCoroutine(PrintNotification());
                audiosource.PlayOneShot(checkpointsound);
            }
            if (other.gameObject.tag == "SlowDown")
            {
                // Zones only change speedd, which FixedUpdate applies as motor torque on its next
                // step.
                speedd = 100;
                
            }

            if (other.gameObject.tag == "SpeedUp")
            {
                speedd = 240;
               
            }
        }

        //Notification that shows if points are added to total score
        IEnumerator PrintNotification()
        {
            // Points are added only after the 2.5 s wait, so if StopAllCoroutines runs first (from
            // OnGameEnd, StartGame or StopGame), these 10 points are not counted.
            notification.text = ("+10 Points").ToString();
            notification.enabled = true;

            yield return new WaitForSeconds(2.5f);
            notification.enabled = false;
            scoretextint += 10;
        }

        /// <summary>
        /// Starts the tutorial loop and a watcher that polls for the player closing it; both keep
        /// running until StartGame stops all coroutines.
        /// </summary>
        public void ShowTutorial()
        {
            //Should not come here even if minigameCanvas is set in Inspector window
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }
        public bool tutorialshowing = false;
        IEnumerator Tutorial()
        {
            tutorialshowing = true;

            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            // Repeats every 8 s of real time, replaying the voice line and alternating the
            // instructions with the raise-hand prompt. It has no exit of its own and ends only
            // when its coroutine is stopped.
            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_DRIVING"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_DRIVING_STEER"));

                AudioController.instance.PlayLocalizedVoice("Driving_Tutorial");

                yield return new WaitForSecondsRealtime(4);

                minigamecanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4);
            }
        }
        IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before polling, then checks PlayerClosedTutorial every frame while
            // tutorialshowing is true.
            yield return null;
            while (tutorialshowing)
            {
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    break;
                }
                yield return null;
            }

        }

        /// <summary>
        /// StopAllCoroutines ends the tutorial loop and checker, and any pending checkpoint
        /// notification, before the start sequence runs.
        /// </summary>
        public void StartGame()
        {
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }
        IEnumerator StartGameDelayed()
        {
            wheelCenterImage.SetActive(true);
            minigamecanvas.OpenGameScreen();
            minigamecanvas.HideHearts();
            minigamecanvas.ShowTimer();
            // Shows the full gametime, for example 60 as "60.0"; the invariant culture keeps a
            // period as the decimal separator.
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));

            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("Steer");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_STEER_ARMS"));

            yield return new WaitForSeconds(1);

            // tutorialshowing stays true for this first second, so FixedUpdate cannot drive yet
            // even if the hands were already apart.
            gamestarted = true;
            tutorialshowing = false;

            yield return new WaitForSeconds(2);
        }

        //End screen that shows player's score 
        IEnumerator GameEnding()
        {
            // Zeroing velocity and speedd stops the car and keeps FixedUpdate from applying torque
            // again while the end screen shows the stars for scoretextint.
            rb.velocity = Vector3.zero;
            speedd = 0;
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3);

            // Three seconds later the score goes to the manager's callback; with no
            // DrivingMinigameManager in the scene, the ?. skips the call.
            FindObjectOfType<DrivingMinigameManager>()?.MinigameEnd(scoretextint);
        }

        public void StopGame()
        {
            // Stops the tutorial, start sequence and end sequence coroutines;
            // DrivingMinigameManager.MinigameUnload calls this.
            StopAllCoroutines();
        }

        /// <summary>
        /// Clears callgameend so Timer will not call this again, then restarts coroutines with only
        /// GameEnding. It is reached from collisions here, from CollisionCheck and from Timer.
        /// </summary>
        public void OnGameEnd()
        {
            callgameend = false;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        void Timer()
        {
            if (wheelCenterImage.activeSelf == false && gamestarted == true)
            {
                // Example: with gametime 60, starttime 10 and Time.time 25, the timer shows
                // "45.0"; from Time.time 70 on it shows "0.0" and ends the game once.
                if (Time.time - starttime  >= gametime)
                {
                    minigamecanvas.SetTimerText("0.0");
                    // callgameend keeps OnGameEnd from being called every frame after time runs
                    // out; OnGameEnd also clears it itself.
                    if (callgameend == true)
                    {
                        OnGameEnd();
                        callgameend = false;
                    }

                }
                else
                {
                    minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
                }
            }
        }
        

        /// <summary>
        /// Unregisters from GestureManager when this object is destroyed, if the manager still
        /// exists.
        /// </summary>
        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
     
        }
    }
}
