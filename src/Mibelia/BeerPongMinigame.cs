/*
 * Runs a cup-throwing round. The first throw starts a timer, and each throw spawns a physics ball.
 * The ball is aimed either from recent hand motion or at the spread of still-standing targets, and
 * the round ends once every target reports IsHit. Gesture callbacks call ThrowBall, while balls
 * and targets call back TargetHit or TargetMissed; these clear resolvingThrow and may start a
 * drink popup that blocks throws while popupVisible is set. FixedUpdate fills rolling
 * hand-position buffers that the aiming reads, and after the end Update waits ten seconds, then
 * reloads the scene or hands endPoints to a BeerPongManager.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Mibelia
{
    public class BeerPongMinigame : MonoBehaviour, GestureListener
    {
        //settings
        public bool showDrinkPopupAfterHit = true;
        public bool showDrinkPopupAfterMiss = true;
        /// <summary>
        /// Seconds the drink popup stays up after its 0.1 second scale-in; the fill bar goes from 0
        /// to 1 over this time.
        /// </summary>
        public float drinkPopupDuration = 4f;
        /// <summary>
        /// When true, throws follow the throwing hand's recent motion; when false, they aim around
        /// the remaining targets with a random spread. Toggled with the H key in Update.
        /// </summary>
        public bool aimWithHands = true;

        //references
        public AudioSource audioSource; public AudioClip hitSound;
        public RobotController robot;
        public GameObject ballPrefab;
        /// <summary>
        /// Every spawned ball is appended here and never removed; ResolveTimeout destroys the
        /// object in the last entry.
        /// </summary>
        public List<GameObject> thrownBalls;
        public GameObject targetParent;
        /// <summary>
        /// Refilled in Start from targetParent's children, replacing any inspector value.
        /// </summary>
        public BeerPongTarget[] targets;
        public Transform throwPoint;
        public Transform lowThrowPoint;
        public Transform debugThrowPoint;
        public UIPlusStarsCounterEffect plusStarsEffect;
        public TextMeshProUGUI timeText;
        public TextMeshProUGUI notificationText;
        public TextMeshProUGUI debugText;

        public GameObject drinkPopup; public TextMeshProUGUI drinkText;
        public TextMeshProUGUI timesText;
        public Image drinkPopupFill;
        /// <summary>
        /// When false, the scene's AudioListener is switched off and the end of the round reports
        /// to BeerPongManager instead of reloading the scene.
        /// </summary>
        public bool standalone = true;
        public AudioListener audioListener;

        //private
        int remainingTargets = 99, maxTargets = 1;
        /// <summary>
        /// Aiming values rewritten by GetThrowDirection on every throw; they don't carry over
        /// between calls.
        /// </summary>
        float startTime, endTimer,
            minTargetX, maxTargetX, averageTargetX, currentAngle, currentAimAdjust;
        /// <summary>
        /// Time of the last accepted throw; attempts within throwCooldown seconds of it are
        /// dropped.
        /// </summary>
        float latestThrow; float throwCooldown = 1.2f;
        /// <summary>
        /// Seconds after a high throw before Update treats it as missed if no hit or miss has
        /// resolved it.
        /// </summary>
        readonly float resolveTimelimit = 4f;
        bool latestThrowRight = true;
        /// <summary>
        /// Used only by the editor gizmo to turn a force into a start velocity.
        /// </summary>
        float ballMass = 0.25f;

        /// <summary>
        /// Cleared by the first throw attempt, which also starts the round clock.
        /// </summary>
        bool waitingForStart = true;
        bool gameOver, popupVisible, notificationShowing;

        /// <summary>
        /// latestHits holds the times of the two most recent hits, newest first, for spotting hits
        /// within multiHitGap seconds of each other.
        /// </summary>
        readonly float multiHitGap = 0.5f; float[] latestHits;
        /// <summary>
        /// Set while a high throw is in flight; blocks further high throws until a hit, a miss or
        /// the timeout clears it.
        /// </summary>
        bool resolvingThrow;

        int endPoints;

        #region GESTURING
        PoseNetPoseDecoder poseNet;
        /// <summary>
        /// Rolling buffers of the latest hand positions, capped at 50 in FixedUpdate.
        /// </summary>
        Queue<Vector3> rightHandMovement; Queue<Vector3> leftHandMovement;
        #endregion

        private void Start()
        {
            if (!standalone)
            {
                audioListener.enabled = false;
            }
            // Uses the decoder found in the scene when none is assigned, and launches it.
            if (!poseNet) { poseNet = FindObjectOfType<PoseNetPoseDecoder>(); }
            poseNet.LaunchPoseNet();
            //gestures
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
            }

            //disable UI camera
            GameObject.Find("UIObjects(Clone)")?.SetActive(false);
            GenericPoseManager.instance?.Recalibrate();
            targets = targetParent.GetComponentsInChildren<BeerPongTarget>();
            // Number of standing targets at the start of the round.
            maxTargets = RemainingTargets();
            notificationText.text = "THROW BALL TO START THE GAME";
            latestHits = new float[2];
            drinkPopup.SetActive(false);
            timesText.text = "";
            debugText.text = "";

            // Capacity 50 matches the cap FixedUpdate enforces.
            rightHandMovement = new Queue<Vector3>(50);
            leftHandMovement = new Queue<Vector3>(50);
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                //gestures
                GestureManager.instance.RemoveGesture(new HighThrowRightGesture());
                GestureManager.instance.RemoveGesture(new HighThrowLeftGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }
        /// <summary>
        /// Keeps the AudioListener in step with standalone; an unassigned listener is left alone.
        /// </summary>
        public void SetStandAlone(bool standalone)
        {
            this.standalone = standalone;
            if (!standalone && audioListener != null)
            {
                audioListener.enabled = false;
            } else if (standalone && audioListener != null)
            {
                audioListener.enabled = true;
            }
        }
        private void Update()
        {
            // The notification for the new mode only appears if no other notification is showing.
            if (Input.GetKeyDown(KeyCode.H))
            {
                aimWithHands = !aimWithHands;
                if (aimWithHands)
                {ShowNotification("AIMING WITH HANDS", 2f); } else { ShowNotification("RANDOM THROW DIRECTION", 2f); }
            }

            // Once the game is over, only the end countdown runs. Setting endTimer to -100 after
            // it fires keeps the next frame from firing it again.
            if (gameOver)
            {
                endTimer += Time.deltaTime;
                if (endTimer > 10)
                {
                    if (standalone)
                    {
                        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                    } else
                    {
                        FindObjectOfType<BeerPongManager>()?.MinigameEnd(endPoints);
                    }
                    endTimer = -100;
                } return;
            }

            // Recounted each frame by polling IsHit on every target.
            remainingTargets = RemainingTargets();

            if (!waitingForStart && remainingTargets > 0)
            {
                timeText.text = (Time.time - startTime).ToString("0.0");
            }

            //auto-reload
            if (!waitingForStart && !gameOver && resolvingThrow && Time.time - latestThrow > resolveTimelimit)
            {
                ResolveTimeout();
            }

            // OnGameEnd returns early once gameOver is set, so the score is computed only once.
            if (remainingTargets == 0)
            {
                OnGameEnd();
            }
        }

        /// <summary>
        /// Samples both hands each physics step while a user is detected, dropping the oldest
        /// sample first once a buffer holds 50.
        /// </summary>
        private void FixedUpdate()
        {
            if (!GenericPoseManager.instance.UserDetected)
            {
                return;
            }
            if (rightHandMovement.Count >= 50)
            {
                rightHandMovement.Dequeue();
            }

            if (leftHandMovement.Count >= 50)
            {
                leftHandMovement.Dequeue();
            }

            rightHandMovement.Enqueue(GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3());
            leftHandMovement.Enqueue(GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3());
        }

        //collect hand movement before throw
        Vector3 ThrowHandDirection(bool right)
        {
            // Newest sample minus the one a third of the way in. With a full 50-sample buffer that
            // is a[49] - a[16], the motion over the latest 33 steps.
            Vector3[] a;
            if (right)
            {
                a = rightHandMovement.ToArray();
            } else
            {
                a = leftHandMovement.ToArray();
            }
            return a[a.Length - 1] - a[a.Length / 3];
        }

        /// <summary>
        /// Destroys the most recently spawned ball and counts the throw as a miss.
        /// </summary>
        public void ResolveTimeout()
        {
            Destroy(thrownBalls[thrownBalls.Count - 1]);
            TargetMissed();
        }

        /// <summary>
        /// Called by a target when it launches itself; clears resolvingThrow so the next high throw
        /// is allowed.
        /// </summary>
        public void TargetHit()
        {
            resolvingThrow = false;
            audioSource.PlayOneShot(hitSound);

            // Compares now with the two previous hits. Hits at 10.0, 10.3 and 10.6 make the third
            // a double, since 10.0 is 0.6 seconds back; a triple needs both earlier hits within
            // 0.5 seconds of now.
            if (Time.time - latestHits[0] < multiHitGap && Time.time - latestHits[1] < multiHitGap)
            {
                ShowNotification("Triple hit! Awesome!", 2.5f);
                robot.Jump();
                timesText.text = "3x";
            } else if (Time.time - latestHits[0] < multiHitGap)
            {
                ShowNotification("Double hit!", 1.5f);
                robot.Jump();
                timesText.text = "2x";
            }
            else if (Random.value > 0.6f)
            {
                robot.Cheer();
            }

            // Shifts the history so latestHits[0] is always the newest hit.
            latestHits[1] = latestHits[0];
            latestHits[0] = Time.time;


            // A hit while a popup is already showing gets no popup of its own.
            if (showDrinkPopupAfterHit && !popupVisible)
            {
                StartCoroutine(ShowDrinkPopup());
            }
        }

        /// <summary>
        /// Called on a ball miss or a timeout; after game over nothing happens beyond clearing
        /// resolvingThrow.
        /// </summary>
        public void TargetMissed()
        {
            resolvingThrow = false;
            if (gameOver)
            {
                return;
            }

            if (showDrinkPopupAfterMiss && !popupVisible)
            {
                StartCoroutine(ShowMissPopup());
            }
        }

        /// <summary>
        /// Shares the start and cooldown logic of ThrowBall but neither checks nor sets
        /// resolvingThrow, so low throws are not subject to the timeout.
        /// </summary>
        public void LowThrowBall()
        {
            if (waitingForStart)
            {
                waitingForStart = false;
                startTime = Time.time;
                notificationText.text = "";
            }

            if (popupVisible)
            {
                return;
            }
            // Only an accepted throw stamps latestThrow, so rejected attempts don't extend the
            // wait.
            if (Time.time - latestThrow > throwCooldown)
            {
                latestThrow = Time.time;
            } else { return; }

            LowThrowBallAtPosition(lowThrowPoint.position);
        }

        void LowThrowBallAtPosition(Vector3 position)
        {
            GameObject g = Instantiate(ballPrefab);
            g.transform.position = position;
            Vector3 throwDirection = GetThrowDirection(false);
            thrownBalls.Add(g);
            // Low throws get an instant velocity of 1.35 to 1.65 times the direction, plus a
            // random spin.
            g.GetComponent<Rigidbody>().AddForce(throwDirection * (1.5f + Random.Range(-0.15f, 0.15f)), ForceMode.VelocityChange);
            g.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)));
        }

        /// <summary>
        /// The first attempt starts the round even if the throw itself is then blocked by a popup,
        /// a pending throw or the cooldown.
        /// </summary>
        public void ThrowBall()
        {
            if (waitingForStart)
            {
                waitingForStart = false;
                startTime = Time.time;
                notificationText.text = "";
            }

            if (popupVisible)
            {
                return;
            }
            if (resolvingThrow)
            {
                return;
            }
            if (Time.time - latestThrow > throwCooldown)
            {
                latestThrow = Time.time;
            }
            else { return; }

            ThrowBallAtPosition(throwPoint.position);
        }

        void ThrowBallAtPosition(Vector3 position)
        {
            // Marked pending before spawning, so Update's timeout and ThrowBall's guard see the
            // throw.
            resolvingThrow = true;
            GameObject g = Instantiate(ballPrefab);
            g.transform.position = position;
            Vector3 throwDirection = GetThrowDirection(true);
            Debug.Log(throwDirection);
            // debugThrowPoint is turned to face the throw, then reduced to its yaw alone.
            debugThrowPoint.transform.rotation = Quaternion.LookRotation(throwDirection, Vector3.up);
            debugThrowPoint.transform.rotation = Quaternion.Euler(0, debugThrowPoint.transform.rotation.eulerAngles.y, 0);
            thrownBalls.Add(g);
            // High throws get an instant velocity of 1.1 to 1.4 times the direction, plus a random
            // spin.
            g.GetComponent<Rigidbody>().AddForce(throwDirection * (1.3f + Random.Range(-0.2f, 0.1f)), ForceMode.VelocityChange);
            g.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)));
        }


        /// <summary>
        /// Scans standing targets for the lowest and highest x, both starting from 0, so the range
        /// always includes x = 0. With hand aiming it returns early. Otherwise it aims at the
        /// middle of the range, with scatter growing with its width, and it also rewrites the
        /// chosen throw point's yaw.
        /// </summary>
        Vector3 GetThrowDirection(bool high = true)
        {
            minTargetX = 0f;
            maxTargetX = 0f;
            averageTargetX = 0f;
            currentAngle = 0f;
            currentAimAdjust = 0f;

            int targetCount = 0;
            foreach (BeerPongTarget target in targets)
            {
                if (!target.IsHit())
                {
                    if (target.transform.position.x < minTargetX)
                    {
                        minTargetX = target.transform.position.x;
                    }
                    else if (target.transform.position.x > maxTargetX)
                    {
                        maxTargetX = target.transform.position.x;
                    }

                    targetCount++;
                }
            }

            if (aimWithHands)
            {
                Vector3 throwDirection = ThrowHandDirection(this.latestThrowRight);
                // Only the hand's sideways x matters: the angle is measured from forward to (x, 0,
                // 1). For example, x = 0.5 gives about 26.6 degrees, plus 3 for a right-hand
                // throw, then clamped to 15.
                float throwAngle = Vector3.SignedAngle(Vector3.forward, new Vector3(throwDirection.x, 0, 1), Vector3.up);

                //add hand-based bias
                float addAngle = 3f;
                if (this.latestThrowRight)
                {
                    throwAngle += addAngle;
                } else
                {
                    throwAngle -= addAngle;
                }

                Debug.Log("Throw angle: " + throwAngle.ToString());
                throwAngle = Mathf.Clamp(throwAngle, -15f, 15f);
                // Keeps throwPoint's pitch and sets its yaw; the 2 degree cap adds a small scatter
                // around that heading.
                throwPoint.rotation = Quaternion.Euler(throwPoint.rotation.eulerAngles.x, throwAngle, 0);
                float aimAngle = 2f;
                return MibevikMath.GetPointOnUnitSphereCap(throwPoint.rotation, aimAngle);
            }

            //if there's only one target remaining, mirror one of the x values
            if (targetCount == 1)
            {
                if (minTargetX != 0)
                {
                    maxTargetX = minTargetX;
                } else if (maxTargetX != 0)
                {
                    minTargetX = maxTargetX;
                }
            }

            //get distances to max target positions and average for aim
            averageTargetX = (minTargetX + maxTargetX) * 0.5f;
            // Scatter is ten times the target width, at least 2 degrees. Cups at -0.2 and 0.3 give
            // 5 degrees and an aim yaw of 0.05 * 15 = 0.75 degrees.
            float spread = (maxTargetX - minTargetX) * 10;
            if (spread < 2f)
            {
                spread = 2f;
            }
            currentAngle = spread;

            //change throwpoint angle in Y axis
            if (averageTargetX != 0)
            {
                currentAimAdjust = averageTargetX * 15;
            }

            //apply random rotation on spread
            if (high)
            {
                // Keeps the throw point's pitch, sets its yaw, then picks a direction within
                // currentAngle of its forward.
                throwPoint.rotation = Quaternion.Euler(throwPoint.rotation.eulerAngles.x, currentAimAdjust, 0);
                return MibevikMath.GetPointOnUnitSphereCap(throwPoint.forward, currentAngle);
            } else  //low
            {
                lowThrowPoint.rotation = Quaternion.Euler(lowThrowPoint.rotation.eulerAngles.x, currentAimAdjust, 0);
                return MibevikMath.GetPointOnUnitSphereCap(lowThrowPoint.forward, currentAngle);
            }
            
        }

        public int RemainingTargets()
        {
            int r = 0;
            foreach (BeerPongTarget t in targets)
            {
                if (!t.IsHit())
                {
                    r++;
                }
            }

            return r;
        }

        #region NOTIFICATION

        /// <summary>
        /// A request is dropped, not queued, while another notification is showing or when duration
        /// is not positive.
        /// </summary>
        void ShowNotification(string text, float duration)
        {
            if (duration <= 0) { return; }
            if (!notificationShowing)
            {
                StartCoroutine(Notify(text, duration));
            }
        }

        IEnumerator Notify(string text, float duration)
        {
            notificationShowing = true;
            notificationText.text = text ?? "";
            yield return new WaitForSeconds(duration);
            notificationText.text = "";
            notificationShowing = false;
        }
        #endregion

        #region DRINKPOPUP
        /// <summary>
        /// Scales the popup up over 0.1 seconds (scale = elapsed * 10), then fills the bar over
        /// drinkPopupDuration. popupVisible blocks throws for the whole run, and the multi-hit
        /// label is cleared at the end.
        /// </summary>
        IEnumerator ShowDrinkPopup()
        {
            popupVisible = true;
            drinkText.text = "Somebody else drinks";
            drinkPopup.transform.localScale = Vector3.zero;
            drinkPopupFill.fillAmount = 0;
            drinkPopup.SetActive(true);
            WaitForEndOfFrame wait = new WaitForEndOfFrame();

            float scaleTimer = 0;
            while (scaleTimer < 0.1f)
            {
                scaleTimer += Time.deltaTime;
                drinkPopup.transform.localScale = new Vector3(scaleTimer * 10, scaleTimer * 10, 1);
                yield return wait;
            }
            drinkPopup.transform.localScale = Vector3.one;

            float timer = 0f;
            while (timer < drinkPopupDuration)
            {
                timer += Time.deltaTime;
                drinkPopupFill.fillAmount = timer / drinkPopupDuration;
                yield return wait;
            }
            timesText.text = "";
            drinkPopup.SetActive(false);
            popupVisible = false;
        }

        /// <summary>
        /// Same animation as ShowDrinkPopup, but it also clears the multi-hit label before
        /// starting.
        /// </summary>
        IEnumerator ShowMissPopup()
        {
            popupVisible = true;
            timesText.text = "";
            drinkText.text = "You drink!";
            drinkPopup.transform.localScale = Vector3.zero;
            drinkPopupFill.fillAmount = 0;
            drinkPopup.SetActive(true);
            WaitForEndOfFrame wait = new WaitForEndOfFrame();

            float scaleTimer = 0;
            while (scaleTimer < 0.1f)
            {
                scaleTimer += Time.deltaTime;
                drinkPopup.transform.localScale = new Vector3(scaleTimer * 10, scaleTimer * 10, 1);
                yield return wait;
            }
            drinkPopup.transform.localScale = Vector3.one;

            float timer = 0f;
            while (timer < drinkPopupDuration)
            {
                timer += Time.deltaTime;
                drinkPopupFill.fillAmount = timer / drinkPopupDuration;
                yield return wait;
            }
            timesText.text = "";
            drinkPopup.SetActive(false);
            popupVisible = false;
        }

        #endregion

        /// <summary>
        /// Score is 150 minus half a point per second of play, at least 1. For example, 60 seconds
        /// gives 120, and 300 seconds or more gives 1.
        /// </summary>
        void OnGameEnd()
        {
            if (gameOver) { return; }
            gameOver = true;
            endPoints = (int)(150 - (Time.time - startTime) * 0.5f);
            if (endPoints <= 0) { endPoints = 1; }
            notificationText.text = "ALL DONE!";
        }

        public void ShowTutorial()
        {
        }

        /// <summary>
        /// Records which hand's buffer the aim should read before throwing; other gesture names are
        /// ignored.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            switch (gesture.Name)
            {
                case "highthrowright":
                    latestThrowRight = true;
                    ThrowBall();
                    break;
                case "highthrowleft":
                    latestThrowRight = false;
                    ThrowBall();
                    break;
                default:
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        /// <summary>
        /// Drag-free projectile position: start + v t + g t² / 2.
        /// </summary>
        public Vector3 PlotTrajectoryAtTime(Vector3 start, Vector3 startVelocity, float time)
        {
            return start + startVelocity * time + Physics.gravity * time * time * 0.5f;
        }

        /// <summary>
        /// Editor preview: forces of 1.1 and 1.4 over ballMass 0.25 give start speeds of 4.4 and
        /// 5.6 along throwPoint.forward, drawn as 50 points 0.05 seconds apart.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Vector3 low = throwPoint.forward * 1.1f / ballMass;
            Vector3 high = throwPoint.forward * 1.4f / ballMass;
            Gizmos.color = Color.green;
            for (int i = 0; i < 50; i++)
            {
                Gizmos.DrawSphere(PlotTrajectoryAtTime(throwPoint.position, low, 0.05f * i), 0.02f);
                Gizmos.DrawSphere(PlotTrajectoryAtTime(throwPoint.position, high, 0.05f * i), 0.02f);
            }
        }
    }
}
