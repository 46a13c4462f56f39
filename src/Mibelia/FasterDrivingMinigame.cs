/*
 * Runs a driving minigame in which the player's tracked hands steer a physics car. Start shows the
 * tutorial and launches pose tracking. Once the player closes the tutorial, StartGame shows the
 * wheel prompt, and Update waits until the hands are held far enough apart for half a second
 * before it enables driving and records starttime. FixedUpdate then applies constant torque to all
 * four wheels and steers the front pair from the height difference between the hands, while Timer
 * counts down. A timeout or a hit on a tagged end object runs GameEnding, which stops the car and
 * hands the score to FasterDrivingMinigameManager.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class FasterDrivingMinigame : MonoBehaviour, GestureListener
    {
        public AudioSource audiosource;
        /// <summary>
        /// Played once each time the car enters an AddPoint trigger.
        /// </summary>
        public AudioClip checkpointsound;

        public GameObject car;

        private float Rotation = 0;

        private float armsTimer = 0;

        /// <summary>
        /// Motor torque written to all four wheels on every physics step while driving. Trigger
        /// zones set it to 100 or 240 and GameEnding sets it to 0, and each change takes effect on
        /// the next FixedUpdate.
        /// </summary>
        public float actualSpeed = 170;

        /// <summary>
        /// Round length in seconds; Timer counts it down from starttime.
        /// </summary>
        [SerializeField]
        private float gametime = 60;

        public Rigidbody rb;

        public WheelCollider leftFrontWheel, rightFrontWheel, leftBackWheel, rightBackWheel;

        public GameObject steeringwheel;

        /// <summary>
        /// rotation is the current hand-derived angle and oldrotation the previous step's.
        /// targetrotation adds up the per-step changes and is applied to the steering wheel model.
        /// </summary>
        private float rotation, oldrotation, targetrotation;

        /// <summary>
        /// Time.time at the moment the hands were first held apart long enough; the countdown is
        /// measured from here, not from StartGame.
        /// </summary>
        public float starttime;

        public bool gamestarting;
        /// <summary>
        /// Set one second into StartGameDelayed; together with the hidden wheel prompt it lets
        /// Update run Timer.
        /// </summary>
        public bool gamestarted;

        public bool gameended;

        /// <summary>
        /// True from Tutorial until StartGameDelayed clears it; FixedUpdate does nothing while it
        /// is set.
        /// </summary>
        public bool tutorialshowing;

        public UIMinigameCanvas minigamecanvas;

        /// <summary>
        /// Score, ten per checkpoint, passed to the end screen stars and to the manager.
        /// </summary>
        public int scoretextint;

        private PoseNetPoseDecoder posenet;
        public TextMeshProUGUI notification;

        /// <summary>
        /// Multiplier from the hand height difference to the front wheel steer angle in degrees.
        /// </summary>
        public float speed = 7;

        /// <summary>
        /// Minimum distance between the two hand joints, in pose units, that counts as holding the
        /// wheel.
        /// </summary>
        private float minHandDistance = 1.3f;

        public bool customerrighthandOK;
        public bool customerlefthandOK;
        /// <summary>
        /// Cleared by OnGameEnd so that Timer triggers the end only once after the countdown runs
        /// out.
        /// </summary>
        public bool callgameend;

        /// <summary>
        /// Hand markers on the wheel prompt. Update moves them sideways with the hands and tints
        /// them green while the hands are far enough apart.
        /// </summary>
        public Image wheelRightHandIndicator;
        public Image wheelLeftHandIndicator;
        /// <summary>
        /// Active only from StartGameDelayed until the hands have been held apart for half a
        /// second. While active it blocks the countdown, and it is what Update checks before
        /// running the hand-start logic.
        /// </summary>
        public GameObject wheelCenterImage;

        public bool StartEnginee;

        public bool startWithEngine = false;

        /// <summary>
        /// Seconds the hands have stayed at least minHandDistance apart; reset to 0 whenever they
        /// come closer.
        /// </summary>
        private float startTimer;
        public bool wheelIndicatorsVisible = true;
        /// <summary>
        /// Set once the hand start succeeds; FixedUpdate drives the car only while it is true.
        /// </summary>
        public bool ishandstrue = false;

        /// <summary>
        /// Set on the first driving step; from then on Update adds frame time to lapTime.
        /// </summary>
        public bool carstarted = false;
        public float lapTime = 0;

        public bool starting = true;


        private void Awake()
        {
            // Hidden until StartGameDelayed shows it, so Update's hand-start logic cannot run
            // during the tutorial.
            wheelCenterImage.SetActive(false);
        }

        // Start is called before the first frame update
        void Start()
        {
            // Armed so that the first timeout can end the game.
            callgameend = true;
            audiosource = GetComponent<AudioSource>();
            notification.enabled = false;

            if (!posenet)
            {
                posenet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            ShowTutorial();
            posenet.LaunchPoseNet(-1);
            if (GenericPoseManager.instance != null)
            {
                GenericPoseManager.instance.Recalibrate();
            }
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            customerlefthandOK = true;
            customerrighthandOK = true;

            // Smoothing used during play; GameEnding sets it back to 0.
            MibevikData.Instance.posenetSmoothFactor = 12;
        }

        private void FixedUpdate()
        {
            // Nothing drives until the tutorial is closed and the hands have started the car.
            if(!tutorialshowing)
            {
                if (ishandstrue == true)
                {
                    carstarted = true;
                    Vector3 righthandpos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                    Vector3 lefthandpos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();

                    oldrotation = rotation;
                    float dist = (righthandpos - lefthandpos).magnitude;
                    // Example: left hand at y 0.5 and right hand at y 0.2 give (−0.2 + 0.5) × −40
                    // = −12 degrees.
                    rotation = ((-righthandpos.y) + lefthandpos.y) * -40;
                    // Adds this step's change in rotation. Both values start at 0, so
                    // targetrotation ends up following rotation.
                    targetrotation -= oldrotation - rotation;
                    steeringwheel.transform.localRotation = Quaternion.Euler(0, 0, targetrotation);


                    // Constant drive: every wheel gets the same torque on each step, so only
                    // actualSpeed sets how hard the car is pushed.
                    leftFrontWheel.motorTorque = actualSpeed;
                    rightFrontWheel.motorTorque = actualSpeed;
                    leftBackWheel.motorTorque = actualSpeed;
                    rightBackWheel.motorTorque = actualSpeed;


                    // With speed 7 and the same hands as above, each front wheel gets 7 × 0.3 =
                    // 2.1 degrees, while the wheel model turns the opposite way because of the −40
                    // factor.
                    leftFrontWheel.steerAngle = speed * ((-righthandpos.y) + lefthandpos.y);
                    rightFrontWheel.steerAngle = speed * ((-righthandpos.y) + lefthandpos.y);

                    // The A and D keys override the hand-derived angle of the left front wheel
                    // only, setting it to −25 or 25 degrees.
                    if (Input.GetKey(KeyCode.A))
                    {
                        leftFrontWheel.steerAngle = -25;
                    }

                    if (Input.GetKey(KeyCode.D))
                    {
                        leftFrontWheel.steerAngle = 25;
                    }
                }
            }
        }

        private void Update()
        {
            if (carstarted == true)
            {
                // Counts from the first driving step, independent of the countdown.
                lapTime += Time.deltaTime;
            }

            // The countdown runs only after the game has started and the wheel prompt has been
            // cleared.
            if (gamestarted && !wheelCenterImage.activeSelf)
            {
                Timer();
            }

            if (wheelCenterImage.activeSelf)
            {
                // Without a detected user the joints are not read, so the indicators and
                // startTimer keep their last values.
                if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
                {
                    return;
                }
                Vector3 righthandpos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
                Vector3 lefthandpos = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();


                float xlimit = 320;
                float xlimitnegative = -xlimit;
                float xlimitposite = xlimit;

                // Each indicator follows its hand's x scaled by 360. If the result exceeds 320 in
                // size, it is pinned to −320 for the left marker and 320 for the right. Example:
                // right hand x 0.5 gives 180, and left hand x −1 gives −360, which is pinned to
                // −320.
                xlimitnegative = lefthandpos.x * 360;
                if (Mathf.Abs(xlimitnegative) > xlimit)
                {
                    xlimitnegative = -xlimit;
                }

                xlimitposite = righthandpos.x * 360;
                if (Mathf.Abs(xlimitposite) > xlimit)
                {
                    xlimitposite = xlimit;
                }


                wheelLeftHandIndicator.rectTransform.localPosition = new Vector3(xlimitnegative, 0, 0);
                wheelRightHandIndicator.rectTransform.localPosition = new Vector3(xlimitposite, 0, 0);

                float distanceBetweenHands = (righthandpos - lefthandpos).magnitude;
                if (distanceBetweenHands >= minHandDistance)
                {
                    Color handColor = Color.green;
                    handColor.a = 0.75f;
                    wheelLeftHandIndicator.color = handColor;
                    wheelRightHandIndicator.color = handColor;

                    // The hands must stay apart for more than 0.5 s in a row; any frame with them
                    // closer resets the count in the else branch.
                    startTimer += Time.deltaTime;

                    if (startTimer > 0.5f)
                    {
                        StartEngine();
                        StartCoroutine(FadeMiddleHands());

                        ishandstrue = true;
                        // Hiding the prompt stops this block from running again, so the start
                        // steps happen once and Timer begins on the next frame.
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

        // For display purposes
        private void StartEngine()
        {
            float x = 0;
            notification.text = "MENNÄÄN!";
            while (x < 10)
            {
                notification.enabled = true;
                x += Time.deltaTime;
            }

            notification.enabled = false;
        }

        // Gradually fades the wheel end hand indicators
        private IEnumerator FadeMiddleHands()
        {
            if(wheelLeftHandIndicator == null || wheelRightHandIndicator == null)
            {
                yield break;
            }

            // Over about one second of frame time, lerps both markers from the right marker's
            // current colour to white at 0.25 alpha, then records that the indicators are faded.
            float fadeTimer = 0;
            Color startColor = wheelRightHandIndicator.color;
            Color targetColor = Color.white;
            targetColor.a = 0.25f;
            while (fadeTimer < 1f)
            {
                Color c = Color.Lerp(startColor, targetColor, fadeTimer);
                wheelLeftHandIndicator.color = c;
                wheelRightHandIndicator.color = c;
                fadeTimer += Time.deltaTime;
                yield return null;
            }
            wheelIndicatorsVisible = false;
        }

        private void OnCollisionEnter(Collision collision)
        {

            // Both tags end the game the same way, and OnGameEnd clears callgameend so Timer does
            // not end it again on timeout.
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

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.tag == "AddPoint")
            {
                StartCoroutine(PrintNotification());
                audiosource.PlayOneShot(checkpointsound);
            }

            if (other.gameObject.tag == "SlowDown")
            {
                // Torque zones: 100 slows the car and 240 speeds it up, until another zone or the
                // game end changes actualSpeed.
                actualSpeed = 100;
            }

            if (other.gameObject.tag == "SpeedUp")
            {
                actualSpeed = 240;
            }
        }

        private IEnumerator PrintNotification()
        {
            notification.text = "+10 Points";
            notification.enabled = true;
            yield return new WaitForSeconds(2.5f);
            notification.enabled = false;
            // Points are added only after the 2.5 s notification, so a StopAllCoroutines call in
            // OnGameEnd during that wait cancels the award.
            scoretextint += 10;

        }

        #region Minigame lifecycle methods

        // 1.
        public void ShowTutorial()
        {
            // Fetches the shared canvas if none was assigned, because Tutorial uses it at once.
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            // The two coroutines run side by side: Tutorial repeats the instructions, and
            // TutorialCloseChecker starts the game when the player closes them.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialshowing = true;
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            // Repeats every 8 s until StartGame's StopAllCoroutines ends it.
            while (true)
            {
                // Show text instructions when tutorial is active
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_DRIVING"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_DRIVING_STEER"));
                AudioController.instance.PlayLocalizedVoice("Driving_Tutorial");
                yield return new WaitForSecondsRealtime(4f);
                minigamecanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before polling the canvas.
            yield return null;
            while (tutorialshowing)
            {
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    // StartGame stops every coroutine on this component, this one included, so the
                    // yield break only covers the case where it returns.
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        // 2.
        public void StartGame()
        {

            // Stops the tutorial loop and its checker, and anything else running when the tutorial
            // was skipped, before the game screen opens.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        // Minigame UI is shown only when the game actually starts
        private IEnumerator StartGameDelayed()
        {
            // Start training when user raises hands up
            wheelCenterImage.SetActive(true);
            minigamecanvas.OpenGameScreen();
            minigamecanvas.HideHearts();
            minigamecanvas.ShowTimer();
            // Shows the full time, for example 60 as "60.0", using invariant culture so the
            // decimal mark is a period.
            minigamecanvas.SetTimerText(gametime.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("Steer");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_STEER_ARMS"));

            yield return new WaitForSeconds(1f);
            // The gameplay flags switch one second after the screen opens; the countdown still
            // waits for the hand start in Update.
            gamestarted = true;
            tutorialshowing = false;
            yield return new WaitForSeconds(2f);
        }

        // 3.
        private IEnumerator GameEnding()
        {
            // Stops the car: zero velocity now, and zero torque for every later FixedUpdate.
            MibevikData.Instance.posenetSmoothFactor = 0;
            rb.velocity = Vector3.zero;
            actualSpeed = 0;

            // Shows stars from the score, waits 3 s on the end screen, then reports the score to
            // the manager if one is in the scene.
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3f);

            FasterDrivingMinigameManager m = FindObjectOfType<FasterDrivingMinigameManager>();
            if (m) m.MinigameEnd(scoretextint);
        }

        // 4.
        public void StopGame()
        {
            // Called by the manager on unload; only coroutines stop, not the physics drive.
            StopAllCoroutines();
        }
        #endregion

        // Automatically called from game if needed
        public void OnGameEnd()
        {
            // Cleared first so a timeout in a later frame cannot end the game again.
            callgameend = false;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        private void Timer()
        {
            if (wheelCenterImage.activeSelf == false && gamestarted == true)
            {
                // Example: with gametime 60 and 12.34 s since starttime the timer shows "47.7". At
                // 60 s or more it shows "0.0" and ends the game once.
                if (Time.time - starttime >= gametime)
                {
                    minigamecanvas.SetTimerText("0.0");
                    if (callgameend)
                    {
                        OnGameEnd();
                        callgameend = false;                  
                    }
                }
                else
                {
                    minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        private void OnDestroy()
        {
            // Unregisters this listener if the gesture manager still exists during teardown.
            if (GestureManager.instance)
                GestureManager.instance.RemoveListener(this);
        }

        /// <summary>
        /// Steering reads joint positions directly, so the gesture callbacks do nothing here.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {

        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
    }
}
