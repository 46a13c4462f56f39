/*
 * Runs a ski-jump run driven by pose gestures. Squatting on the run speeds the skier along a
 * spline, and releasing the squat past halfway launches it into a simple ballistic flight. The
 * flight ends when the skier drops below the slope spline. Update runs the per-frame state
 * machine, and the two gesture callbacks start the run and handle take-off, so all three share the
 * state, velocity and mid-air fields. Landing scores the distance along the slope, and Reset later
 * returns the follower to the reset spline.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class SkiJumper : MonoBehaviour, GestureListener
    {
        public GameObject skisGround;
        public GameObject skisAir;
        public GameObject skisLanded;
        public GameObject playerIdle;
        public GameObject playerSquatting;
        public GameObject playerMidAir;
        public Dreamteck.Splines.SplineComputer slopeSpline;
        public Dreamteck.Splines.SplineComputer resetSpline;
        public TextMeshProUGUI scoreText;
        Dreamteck.Splines.SplineFollower follower;
        /// <summary>
        /// Flight velocity in world units per second; x is taken from the follower speed at
        /// take-off and y is pulled down by gravity in Update.
        /// </summary>
        Vector3 velocity = Vector3.zero;
        SkiJumpState state;
        float landTime;
        float landInputTime;
        float midAirTimer;
        bool jumpFailed;

        void Start()
        {
            follower = GetComponent<Dreamteck.Splines.SplineFollower>();

            FindObjectOfType<PoseNetPoseDecoder>().LaunchPoseNet();

            GestureManager.instance.RegisterGesture(new SquatGesture());
            GestureManager.instance.RegisterListener(this);
        }

        void Update()
        {
            float squatProgress = GestureManager.instance.GetGestureProgress("squat");

            switch (state)
            {
                case SkiJumpState.jumping:
                    // Both are cleared every frame on the run, so each flight starts with a fresh
                    // timer and flag.
                    midAirTimer = 0;
                    jumpFailed = false;
                    // Acceleration needs a nonzero speed, which OnGestureCompleted supplies;
                    // squatting then adds 4 units per second each second.
                    if (follower.followSpeed > 0 && squatProgress > 0.5f)
                    {
                        follower.followSpeed += 4 * Time.deltaTime;
                        playerIdle.SetActive(false);
                        playerSquatting.SetActive(true);
                    }
                    else
                    {
                        playerIdle.SetActive(true);
                        playerSquatting.SetActive(false);
                    }
                    // Jump off the slope if reached the end.
                    if(follower.clampedPercent >= 0.99)
                    {
                        Debug.Log(follower.followSpeed);
                        // Sliding off the end still squatting is a failed jump: the skier leaves
                        // flat, with no lift.
                        jumpFailed = true;

                        state = SkiJumpState.midAir;
                        playerIdle.SetActive(false);
                        playerSquatting.SetActive(false);
                        playerMidAir.SetActive(true);
                        velocity.y = 0;
                        velocity.x = follower.followSpeed;
                        follower.enabled = false;
                        transform.rotation = Quaternion.Euler(30, 90, 0);
                    }

                    break;

                case SkiJumpState.midAir:
                    midAirTimer += Time.deltaTime;
                    transform.position += velocity * Time.deltaTime;
                    velocity.y -= 6 * Time.deltaTime;

                    // A failed jump loses horizontal speed at 10 per second after half a second,
                    // never below 18; leaving at 24 reaches 18 after 0.6 seconds more.
                    if (jumpFailed && midAirTimer > 0.5f && velocity.x > 18)
                    {
                        velocity.x = Mathf.Max(18, velocity.x - 10 * Time.deltaTime);
                    }

                    // See if landed
                    double project = slopeSpline.Project(transform.position);
                    // Landing means being below the nearest slope point, found by projecting the
                    // position onto the spline.
                    if (transform.position.y < slopeSpline.EvaluatePosition(project).y)
                    {
                        state = SkiJumpState.landed;
                        playerMidAir.SetActive(false);
                        playerIdle.SetActive(true);

                        // The landed state has no Update case, so the re-enabled follower alone
                        // carries the skier on from the landing spot.
                        follower.computer = slopeSpline;
                        follower.SetPercent(project, false);
                        follower.enabled = true;
                        // Avoid completely stopping
                        follower.followSpeed = 20;

                        // Score is the distance along the slope: landing at percent 0.6 on a
                        // 150-unit spline gives 90.
                        int score = (int)(project * slopeSpline.CalculateLength());
                        scoreText.text = score.ToString();
                        scoreText.gameObject.SetActive(true);

                        StartCoroutine(Reset());
                    }

                    break;
            }
        }

        IEnumerator Reset()
        {
            yield return new WaitForSecondsRealtime(5);
            scoreText.gameObject.SetActive(false);
            playerIdle.SetActive(true);
            playerSquatting.SetActive(false);
            playerMidAir.SetActive(false);
            // The next run starts from rest, so another squat is needed to move.
            follower.computer = resetSpline;
            follower.followSpeed = 0;
            follower.SetPercent(0, false);
            state = SkiJumpState.jumping;
            velocity = Vector3.zero;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (gesture.Name == "squat")
            {
                FindObjectOfType<PoseNetPoseDecoder>().lockFloor = true;
                if (state == SkiJumpState.jumping)
                {
                    // Only a stopped skier is nudged, giving Update's acceleration check a nonzero
                    // speed.
                    if (follower.followSpeed == 0)                      
                        follower.followSpeed = 1;                    
                }
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            if (gesture.Name == "squat")
            {
                FindObjectOfType<PoseNetPoseDecoder>().lockFloor = false;
                // Releases before halfway only stop acceleration.
                if (state == SkiJumpState.jumping && follower.clampedPercent > 0.5)
                {
                    state = SkiJumpState.midAir;
                    playerIdle.SetActive(false);
                    playerSquatting.SetActive(false);
                    playerMidAir.SetActive(true);
                    // Maps percent 0.5 to 1 onto 0 to 1: releasing at 0.9 gives y 0.8 and vertical
                    // speed 3.2.
                    float y = ((float)follower.clampedPercent * 2 - 1);
                    velocity.y = Mathf.Lerp(0, 1, y) * 4;
                    velocity.x = follower.followSpeed;
                    follower.enabled = false;
                    transform.rotation = Quaternion.Euler(30, 90, 0);
                }
                else if (state == SkiJumpState.midAir && midAirTimer < 0.5f)
                {
                    jumpFailed = false;
                    velocity.y = 4;
                }
            }
        }
    }
}
