/*
 * Runs a gesture-driven rowing minigame. StartGame chains river segments, then FixedUpdate pushes
 * the rigidbody forward. A left or right gesture animates a paddle. If the gesture matches the
 * current river's direction, MoveToDot steers the boat onto that river's spline and a
 * SplineFollower carries it to the end; otherwise the boat yaws 40 degrees. The lerping flag marks
 * a guided move and blocks rowing, pushing, collisions and triggers meanwhile. A timer ends the
 * game, showing points as stars and reporting them to the minigame manager.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Dreamteck.Splines;
using MoreMountains.NiceVibrations;

namespace Mibelia {
public class RowerScript : MonoBehaviour, GestureListener, IMinigame
{
    private UIMinigameCanvas minigameCanvas;
    private PoseNetPoseDecoder poseNet;
    private bool tutorialShowing = false;
    private bool gameActive = false;
    public int lives = 3;

    public int points = 0;

    /// <summary>
    /// Total segments including the scene's River Start; riverSegments must hold at least this
    /// many.
    /// </summary>
    public int segmentCount = 5;
    /// <summary>
    /// Game length in seconds, counted by Timer from startTime.
    /// </summary>
    public float gameTime;
    private float startTime;

    [Range(5f, 25f)]
    public float speed = 16.0f;
    [Range(0.0f, 2f)]
    [SerializeField]
    private float moveSmooth = 1.0f;
    /// <summary>
    /// Velocity state shared by the SmoothDamp calls in Move and MoveToDot.
    /// </summary>
    Vector3 velocity = Vector3.zero;

    public GameObject currentRiver;
    public GameObject[] riverPrefabs;
    public GameObject[] riverSegments;
    public GameObject[] paddles;

    public SplineComputer currentSpline;
    SplineFollower follower;
    /// <summary>
    /// True while Row or MoveToDot owns the boat.
    /// </summary>
    public bool lerping;
    /// <summary>
    /// Yaw of the newest Turn. MoveToDot sets it to 0, which ends any running Turn.
    /// </summary>
    int turnDir;

    private Vector3 rightHand;
    private Vector3 leftHand;
    private Rigidbody rb;

    // Start is called before the first frame update
    void Start(){
        // speed is forced to 16, overriding the inspector value.
        speed = 16;
        follower = GetComponent<SplineFollower>();
        lerping = false;

        rb = GetComponent<Rigidbody>();

        // Registers for the two high-throw gestures that OnGestureCompleted maps to left and right
        // rows.
        if (GestureManager.instance) {
            GestureManager.instance.RegisterListener(this);

            GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
            GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
        }

        if (!poseNet) {
            poseNet = FindObjectOfType<PoseNetPoseDecoder>();
        }

        poseNet.LaunchPoseNet(-1);

        GenericPoseManager.instance?.Recalibrate();
    }

    void OnDestroy() {
        if (GestureManager.instance) {
            GestureManager.instance.RemoveGesture(new HighThrowRightGesture());
            GestureManager.instance.RemoveGesture(new HighThrowLeftGesture());

            GestureManager.instance.RemoveListener(this);
        }
    }



    void Update() {
        // Pressing T starts the game directly, without the tutorial.
        if (Input.GetKeyDown(KeyCode.T)) {
            StartGame();
        }
        if (gameActive) Timer();
    }

    void FixedUpdate() {
        if (!lerping && gameActive)
        {
            Move(speed);
        }
    }

    public void Move(float move) {
        // Eases the rigidbody velocity toward forward * speed with a 0.5 s smoothing time, once
        // per physics step while not guided.
        Vector3 wantedVelocity = transform.forward * speed;
        rb.velocity = Vector3.SmoothDamp(rb.velocity, wantedVelocity, ref velocity, 0.5f);
    }

    IEnumerator Row(string dir)
    {
        // The 0.4 s wait lets the paddle animation play before the direction is compared.
        float interval = 0.4f;
        if (lerping || !gameActive) { yield break; }
        lerping = true;
        switch (dir)
        {
            case "left":
                print("swinging left");
                paddles[0].GetComponentInChildren<Animator>().SetTrigger("RowLeft");
                yield return new WaitForSeconds(interval);
                // On a match MoveToDot takes over, and lerping stays true until it finishes.
                if (currentRiver.GetComponent<RowerRiver>().direction == dir)
                {
                    StartCoroutine(MoveToDot(false));
                    yield break;
                }
                
                // break falls through to Turn(-40) below.
                break;
            case "right":
                print("swinging right");
                paddles[1].GetComponentInChildren<Animator>().SetTrigger("RowRight");
                yield return new WaitForSeconds(interval);
                if (currentRiver.GetComponent<RowerRiver>().direction == dir)
                {
                    StartCoroutine(MoveToDot(false));
                    yield break;
                }

                // A right row that doesn't match turns toward yaw +40; the left case turns toward
                // -40. The targets are absolute yaws, so repeated rows to one side aim at the same
                // heading.
                StartCoroutine(Turn(40));
                lerping = false;
                yield break;
            default:
                yield break;
        }

        StartCoroutine(Turn(-40));
        lerping = false;
    }

    IEnumerator Turn(int dir) {
        turnDir = dir;
        Quaternion target = Quaternion.Euler(0.0f, dir, 0.0f);

        // Compares only the y components of the quaternions; the loop ends when Slerp comes
        // within 0.001 of them, or when a later turn to the other side or MoveToDot takes over.
        while (turnDir == dir && Mathf.Abs(transform.rotation.y - target.y) > 0.001f) {
            // Each step covers 2*deltaTime of the remaining rotation, e.g. 4% at a deltaTime of
            // 0.02.
            float angularRate = 2.0f * Time.deltaTime;
            transform.rotation = Quaternion.Slerp(rb.rotation, target, angularRate);

            yield return new WaitForFixedUpdate();
        }
    }

    IEnumerator MoveToDot(bool hit)
    {
        lerping = true;
        // Ends any turn still running, so it doesn't steer against the approach.
        turnDir = 0;
        rb.velocity = Vector3.zero;
        currentSpline = currentRiver.GetComponentInChildren<SplineComputer>();
        follower.computer = currentSpline;
        // Spline percent nearest the boat.
        double targetPercent = currentSpline.Project(transform.position, 3, 0.0, 1.0);
        SplineResult targetPoint = currentSpline.Evaluate(targetPercent);
        // If that point is less than 4 units ahead in world z, or behind, the projection is redone
        // from 10 units further along z. E.g. a boat at z 50 with the point at z 52 projects again
        // from z 60.
        if (targetPoint.position.z - transform.position.z < 4f) {
            print("switched up");
            targetPercent = currentSpline.Project(transform.position + new Vector3(0, 0, 10f), 3, 0.0, 1.0);
            targetPoint = currentSpline.Evaluate(targetPercent);
        } 
        print(targetPercent);

        Quaternion targetRot = Quaternion.LookRotation(targetPoint.position - transform.position, Vector3.up);
        // After a ground hit the boat waits 0.5 s before being steered.
        if (hit) { yield return new WaitForSeconds(0.5f); }
        while (Vector3.Distance(transform.position, targetPoint.position) > 0.2f)
        {
            // Leaves the approach if the boat already projects to the end of the spline.
            if (currentSpline.Project(transform.position, 3, 0.0, 1.0) == 1)
            {
                break;
            }
            float angularRate = 25f;
            // Within 17 units the boat turns to the spline's own rotation at the target; farther
            // away it faces the target. Either way it turns at most 25 degrees per second.
            if (Vector3.Distance(transform.position, targetPoint.position) < 17f)
            {
                targetRot = targetPoint.rotation;
            }
            else
            {
                targetRot = Quaternion.LookRotation(targetPoint.position - transform.position, Vector3.up);
            }
            transform.position = Vector3.SmoothDamp(transform.position, targetPoint.position, ref velocity, moveSmooth * Time.deltaTime, speed, 4);
            float rotateSpeed = angularRate * Time.deltaTime;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, rotateSpeed);

            yield return new WaitForFixedUpdate();
        }
        // From the reached point the follower carries the boat at speed until the boat projects to
        // the end of the spline.
        follower.SetPercent(targetPercent, false);
        follower.followSpeed = speed;
        follower.autoFollow = true;
        yield return new WaitUntil(() => currentSpline.Project(transform.position, 3, 0.0, 1.0) == 1);
        // The rigidbody is then relaunched forward and one point is scored per completed spline.
        // Control returns to FixedUpdate and gestures.
        rb.velocity = transform.forward * speed;
        points++;
        follower.autoStartPosition = false;
        follower.autoFollow = false;
        lerping = false;
    }

    public void LoseLife() {
        // With the default 3 lives, the third loss sets gameActive false, which stops Timer and
        // forward motion; the end screen is not opened here.
        lives--;
        if (lives <= 0)
        {
            print("GAME OVER");
            gameActive = false;
        }
    }

    // Ignored while guided, so a ground hit does not start a second MoveToDot beside the first.
    void OnCollisionEnter(Collision other) {
        // A ground hit steers the boat back onto the current river's spline.
        if (other.gameObject.CompareTag("Ground") && !lerping){
            StartCoroutine(MoveToDot(true));
        }
    }

    void OnTriggerStay(Collider other) {
        if (lerping) { return; }
        // A SplineChange trigger switches to its parent river and guides the boat onto it. An
        // AddPoint trigger only updates the river, so the next row is compared against its
        // direction.
        if (other.gameObject.CompareTag("SplineChange")){
            currentRiver = other.transform.parent.gameObject;
            currentSpline = currentRiver.GetComponentInChildren<SplineComputer>();
            StartCoroutine(MoveToDot(false));
        } else if (other.gameObject.CompareTag("AddPoint")) {
            currentRiver = other.transform.parent.gameObject;
            currentSpline = currentRiver.GetComponentInChildren<SplineComputer>();
        }
    }

    IEnumerator RowerGame() {
        startTime = Time.time;

        int rand;

        int prev = 0;

        // Segment 0 is the scene object River Start; each new segment is placed at the previous
        // segment's End child.
        riverSegments[0] = GameObject.Find("River Start");

        for (int i = 1; i < segmentCount; i++)
        {
            // Picks an index from 0 to Length-2, and a pick equal to the previous one moves by
            // one. E.g. with 4 prefabs a repeat of 2 becomes 3. prev starts at 0, so the first new
            // segment also avoids index 0.
            rand = Random.Range(0, riverPrefabs.Length-1);

            if (rand == prev) {
                if (rand == riverPrefabs.Length - 1) {
                    rand--;
                } else {
                    rand++;
                }
            }
                

            prev = rand;
            print("r IS CURRENTLY!!!! ===" + rand);
            GameObject go = Instantiate(riverPrefabs[rand], riverSegments[i-1].transform.Find("End").transform.position, Quaternion.identity);
            riverSegments[i] = go;
        }
        currentRiver = riverSegments[0];
        StartCoroutine(MoveToDot(false));
        // Sets gameActive true after the first MoveToDot starts, enabling Timer and movement.
        yield return gameActive = true;
    }

    void Timer()
    {
        // Remaining time is shown with one decimal, e.g. gameTime 60 with 12.34 s elapsed shows
        // 47.7.
        if (Time.time - startTime >= gameTime)
        {
            minigameCanvas.SetTimerText("0.0");
            OnGameEnd();
            return;
        }

        minigameCanvas.SetTimerText((gameTime - (Time.time - startTime)).ToString("F1"));
    }

    // Implement "GestureListener" interface
    public void OnGestureCompleted(GenericGesture gesture)
    {
        switch (gesture.Name)
        {
            case "highthrowleft":
                StartCoroutine(Row("left"));
                break;
            case "highthrowright":
                StartCoroutine(Row("right"));
                break;
        }
    }

    // Implement "GestureListener" interface
    public void OnGestureEnded(GenericGesture gesture)
    {
    }

    public void StartGame() {
        // Ignored while a game runs.
        if (gameActive) { return; }
        if (minigameCanvas == null && UIController.instance != null) {
            minigameCanvas = UIController.instance.GetMinigameCanvas();
        }
        // Ends the endless Tutorial loop and its close checker, along with any earlier game
        // coroutines.
        StopAllCoroutines();
        tutorialShowing = false;

        StartCoroutine(RowerGame());
    }

    public void StopGame() {
        StopAllCoroutines();
    }

    void OnGameEnd() {
        // gameActive goes false first so Timer stops calling this every frame.
        gameActive = false;
        StopAllCoroutines();
        StartCoroutine(GameEnding());
    }

    IEnumerator GameEnding() {
        // With no points, the end screen is opened with a blank argument instead of the default.
        if (points > 0) {
            minigameCanvas.OpenEndScreen();

        } else {
            minigameCanvas.OpenEndScreen(" ");
        }
        minigameCanvas.SetEndStars(points);


        yield return new WaitForSeconds(3f);

        minigameCanvas.DisableCanvas();

        // Reports the points to a GenericMinigameManager on this object, if there is one.
        GetComponent<GenericMinigameManager>()?.MinigameEnd(points);
    }

    public void ShowTutorial() {       
        if (minigameCanvas == null && UIController.instance != null) {
            minigameCanvas = UIController.instance.GetMinigameCanvas();
        }
        StartCoroutine(Tutorial());
        StartCoroutine(TutorialCloseChecker());
    }

    IEnumerator TutorialCloseChecker() {
        yield return null; //Just to make sure we skip a frame

        // Polls once per frame while tutorialShowing and starts the game when the player closes
        // the tutorial.
        while (tutorialShowing) {
            if (minigameCanvas.PlayerClosedTutorial()) {
                StartGame();
                yield break;
            }

            yield return null;
        }
    }

    IEnumerator Tutorial()
    {
        tutorialShowing = true;
        minigameCanvas.EnableCanvas();
        minigameCanvas.OpenTutorial();

        // Loops until StopAllCoroutines, alternating the instruction and a raise-hand prompt every
        // 4 realtime seconds, so time scale does not slow it.
        while (true)
        {
            minigameCanvas.ShowTutorialExerciseInstruction();
            minigameCanvas.SetTutorialTitle("KIIPEILY PELI");
            minigameCanvas.SetTutorialExplanation("Heiluta käsiä ja kiipeile");
            
            yield return new WaitForSecondsRealtime(4f);
            minigameCanvas.ShowRaiseHandPrompt();
            yield return new WaitForSecondsRealtime(4f);
        }
    }
}
}
