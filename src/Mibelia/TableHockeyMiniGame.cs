/*
 * Runs the air-hockey round and moves the player's stick from body tracking. Start launches pose
 * tracking and the tutorial; closing the tutorial calls StartGame, which sets gamestarted, the
 * flag BallCollisionCheck watches to serve the first disc. Each frame, Update steers the opponent
 * stick, relaunches a stalled disc and ticks the countdown. When a user is detected, it also maps
 * the wrist's sideways offset from the spine onto the stick's z position. BallCollisionCheck reads
 * the disc, sticks and goals from here and adds to scoretextint, the score reported at the end.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using System.Globalization;


namespace Mibelia
{
public class TableHockeyMiniGame : MonoBehaviour, GestureListener
{
    public float starttime;
    public bool gamestarting;
    public bool gamestarted;
    public bool gameended;

    public bool tutorialshowing;

    public UIMinigameCanvas minigamecanvas;
    public int scoretextint;

    private PoseNetPoseDecoder posenet;
    public TextMeshProUGUI notification;
    public bool customerrighthandOK;
    public bool customerlefthandOK;

    public bool callgameend;
    public int gametime;

    public GameObject disc;
    public GameObject stick;
    public GameObject owngoal;
    public GameObject opponentgoal;

    public GameObject opponentstick;

    public bool mainHandLocked = false;
    public bool mainHandRight = true;
    /// <summary>
    /// Clamp range for the wrist's x offset from the spine; this range spans the full travel
    /// between the two move limits.
    /// </summary>
    float minHandDistance = -0.7f;
    float maxHandDistance = 0.7f;

    public Transform moveLimitRight;
    public Transform moveLimitLeft;
    readonly float moveLerp = 0.04f;

    public int goalpoint;
    /// <summary>
    /// Seconds the disc has spent nearly still, used by the stall check in Update.
    /// </summary>
    float time;

    public BallCollisionCheck collisioncheck;
    void Start()
    {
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
        // Overrides any inspector value, so every round lasts 100 s.
        gametime = 100;
        callgameend = true;
    }
    void Update()
    {
        // The opponent tracks only while the disc moves toward negative x and no goal is in
        // progress. The factor 0.15 * deltaTime is about 0.0025 at 60 fps, so each frame closes a
        // small part of the z gap.
        if (disc.GetComponent<Rigidbody>().velocity.x < 0f && collisioncheck.goalhappened == false)
        {
            Vector3 opponentsticktransform = opponentstick.transform.position;
            opponentsticktransform.z = Mathf.Lerp(opponentstick.transform.position.z, disc.transform.position.z, 0.15f * Time.deltaTime);
            opponentstick.transform.position = opponentsticktransform;
        }
        Vector3 vector = disc.GetComponent<Rigidbody>().velocity;
        // Speed at or below 0.04 counts toward the 3 s limit only while a disc is in play; the
        // counter is cleared only when it passes 3 s and a serve is restarted.
        if ((double)vector.magnitude <= 0.04f && collisioncheck.gamehasstarted == true)
        {
            this.time += Time.deltaTime;
            if (this.time > 3f)
            {
                StartCoroutine(disc.GetComponent<BallCollisionCheck>().GameStart());
                this.time = 0f;
            }
        }

        if (gamestarted)
        {
            Timer();
        }


        // This return comes after Timer, so the countdown and disc logic keep running when nobody
        // is detected, and only stick control pauses.
        if (GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected)
            return;

        if (GestureManager.instance && GestureManager.instance.poseManager.Pose != null)
        {
            Vector3 rightWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
            Vector3 leftWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
            Vector3 spine = GestureManager.instance.poseManager.Pose.joints[(int)Joints.SpineMid].position.ToVector3();

            Vector3 stickHand;
            if (!mainHandLocked)
            {
                // When no hand is locked, the higher wrist drives the stick.
                stickHand = rightWrist.y > leftWrist.y ? rightWrist : leftWrist;
            }
            else
            {
                stickHand = mainHandRight ? rightWrist : leftWrist;
            }

            float distance = stickHand.x - spine.x;

            if (mainHandLocked)
            {
                if (mainHandRight)
                {
                    // A locked hand's offset is shifted by 0.1 before clamping, down for the right
                    // hand and up for the left.
                    distance -= 0.1f;
                }
                else
                {
                    distance += 0.1f;
                }
            }

            if (distance < minHandDistance) distance = minHandDistance;
            else if (distance > maxHandDistance) distance = maxHandDistance;

            // Maps the clamped offset linearly onto 0..1. An offset of 0.35 gives (0.35 + 0.7) /
            // 1.4 = 0.75, three quarters of the way from moveLimitRight to moveLimitLeft, and an
            // offset of 0 gives the midpoint.
            float percent = (distance - minHandDistance) / (maxHandDistance - minHandDistance);
            Vector3 target = Vector3.Lerp(moveLimitRight.position, moveLimitLeft.position, percent);

            // Only z follows the target, and x and y stay put. The step 4 * deltaTime is about
            // 0.067 at 60 fps, so the stick eases toward the target instead of jumping.
            stick.transform.position = Vector3.Lerp(stick.transform.position, new Vector3(stick.transform.position.x, stick.transform.position.y, target.z), Time.deltaTime * 4f);
        }
    }

    public void ShowTutorial()
    {
        if (minigamecanvas == null && UIController.instance != null)
        {
            minigamecanvas = UIController.instance.GetMinigameCanvas();
        }
        StartCoroutine(Tutorial());
        StartCoroutine(TutorialCloseChecker());
    }

    /// <summary>
    /// Loops every 8 s of real time until StartGame's StopAllCoroutines ends it.
    /// </summary>
    IEnumerator Tutorial()
    {
        tutorialshowing = true;
        minigamecanvas.EnableCanvas();
        minigamecanvas.OpenTutorial();
        while (true)
        {
            minigamecanvas.ShowTutorialExerciseInstruction();
            minigamecanvas.SetTutorialTitle("Play Air Hockey");
            minigamecanvas.SetTutorialExplanation("Play Air Hockey With Hands");
            yield return new WaitForSecondsRealtime(4);
            minigamecanvas.ShowRaiseHandPrompt();
            yield return new WaitForSecondsRealtime(4);
        }
    }

    /// <summary>
    /// Polls each frame; the StartGame call it makes also stops this coroutine and the tutorial
    /// loop.
    /// </summary>
    IEnumerator TutorialCloseChecker()
    {
        yield return null;
        while (tutorialshowing)
        {
            if (minigamecanvas.PlayerClosedTutorial())
            {
                StartGame();
                yield break;
            }
            yield return null;
        }
    }

    public void StartGame()
    {
        StopAllCoroutines();
        StartCoroutine(StartGameDelayed());
        // Shows the score line that BallCollisionCheck hid in its Start.
        collisioncheck.notification.gameObject.SetActive(true);
    }

    IEnumerator StartGameDelayed()
    {
        minigamecanvas.OpenGameScreen();
        minigamecanvas.HideHearts();
        minigamecanvas.ShowTimer();
        minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));
        minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
        minigamecanvas.SetCornerExerciseText("Play air hockey With Your Hands");
        yield return new WaitForSeconds(1f);
        // Setting gamestarted lets BallCollisionCheck serve the first disc; starttime is taken in
        // the same frame, after the 1 s delay.
        gamestarted = true;
        starttime = Time.time;
        tutorialshowing = false;
        yield return new WaitForSeconds(2);
    }

    IEnumerator GameEnding()
    {
        minigamecanvas.OpenEndScreen("");
        minigamecanvas.SetEndStars(scoretextint);
        yield return new WaitForSeconds(3f);
        // The canvas is disabled before the score is reported.
        minigamecanvas.DisableCanvas();
        FindObjectOfType<TableHockeyManager>()?.MinigameEnd(scoretextint);
    }

    public void StopGame()
    {
        StopAllCoroutines();
    }

    public void OnGameEnd()
    {
        StopAllCoroutines();
        StartCoroutine(GameEnding());
    }

    private void OnDestroy()
    {
        if (GestureManager.instance)
        {
            GestureManager.instance.RemoveListener(this);
        }
    }

    /// <summary>
    /// With gametime 100 and 37.2 s elapsed, the text reads 62.8. After time is up, 0.0 is written
    /// every frame, while callgameend limits OnGameEnd to one call.
    /// </summary>
    void Timer()
    {
        if (Time.time - starttime >= gametime)
        {
            minigamecanvas.SetTimerText("0.0");
            if (callgameend)
            {
                OnGameEnd();
                callgameend = false;
                return;
            }
        }
        else
        {
            minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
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
