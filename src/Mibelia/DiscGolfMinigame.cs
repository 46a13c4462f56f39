/*
 * Runs a disc golf hole driven by pose gestures. A left or right outward swing samples the peak
 * gesture progress for 0.2 s, then launches the disc with an impulse along its aim, offset by a
 * swaying aim line. Update watches the Rigidbody, and once the disc is nearly still it places,
 * faces and lifts the disc for the next throw. Penalty callbacks add extra throws. OnGameEnd
 * records the hole, then either returns control to a session manager or moves on to the next track
 * or scene. The flags tutorialShowing, gameStarted, gameEnding, canthrow and allowReset decide
 * which of these steps may run at any moment.
 */
namespace Mibelia
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using TMPro;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;

    /// <summary>
    /// One recorded throw: start and rest positions, their straight-line distance, and penalty
    /// flags. Course and hole numbers are filled in only for the throw that ends a hole when tracks
    /// exist, and ticks holds UTC DateTime ticks taken at launch.
    /// </summary>
    [System.Serializable]
    public class ThrowData
    {
        public Vector3 startPoint;

        public Vector3 endPoint;

        public bool outOfBounds;

        public bool penalty;

        public float distance;

        public bool holeThrow;

        public int courseNumber;

        public int holeNumber;

        public long ticks;
    }

    /// <summary>
    /// Per-hole summary passed to DiscGolfData in OnGameEnd. throws includes penalty throws, time
    /// is seconds since the hole clock started, and ticks holds UTC ticks at hole end.
    /// </summary>
    [System.Serializable]
    public class HoleResult
    {
        public int throws;

        public float time;

        public int courseNumber;

        public int holeNumber;

        public long ticks;
    }

    /// <summary>
    /// Implements GestureListener to receive swing callbacks and IMinigame so that a session can
    /// show the tutorial, start the game and stop it.
    /// </summary>
    public class DiscGolfMinigame : MonoBehaviour, GestureListener, IMinigame
    {
        /// <summary>
        /// Null means standalone mode. ShowTutorial and StartGame fill it from UIController when a
        /// UIController instance exists.
        /// </summary>
        private UIMinigameCanvas minigameCanvas;
        /// <summary>
        /// Set from UIController on the first ShowTutorial or StartGame; stays null in standalone
        /// mode, which selects the standalone tutorial path.
        /// </summary>
        private PoseNetPoseDecoder poseNet;

        public GameObject disc;
        public DiscGolfDisc discScript;
        public Rigidbody discRB;
        public TrailRenderer discTrail;
        public GameObject splashParticlePrefab;

        public DiscGolfLookAtArea startArea;

        public DiscGolfTrack[] tracks;
        /// <summary>
        /// Index into tracks of the hole being played; only GameEndingStandalone advances it.
        /// </summary>
        private int currentTrack;

        public DiscGolfTrack[] courseTracks;

        public Transform discAimPivot;
        public LineRenderer discAimLine;
        /// <summary>
        /// The aim line sways between -12 and +12 degrees at 8 degrees per second, so one sweep
        /// from side to side takes 3 s.
        /// </summary>
        private float maxAimLineRotationAngle = 12f;
        private float aimLineRotationDirection = 1f;
        private float aimLineSpeed = 8f;
        public GameObject virtualCamMain;
        public GameObject virtualCamThrow;
        public GameObject virtualCamMap;
        public UIStandaloneSetup standaloneSetup;

        public Canvas gameCanvas;

        /// <summary>
        /// Throws on the current hole, with one added per penalty; it is reset only when a new
        /// standalone track starts.
        /// </summary>
        public int throwsDone;

        public DiscGolfUI discGolfUI;
        private bool tutorialShowing;

        /// <summary>
        /// Only read in this class, for the end screen stars and MinigameEnd.
        /// </summary>
        public int points;

        /// <summary>
        /// Allows Update to reset the disc once it is at rest. It is cleared after each reset and
        /// set again when a hand fade finishes.
        /// </summary>
        private bool allowReset = true;

        private float startTime;
        private float trackCompleteTime;

        private bool gameStarted;
        private bool gameEnding;

        /// <summary>
        /// Each flag is true for one second during a throw, while FixedUpdate applies sideways
        /// force for that side.
        /// </summary>
        private bool rightHandFade;
        private bool leftHandFade;

        /// <summary>
        /// Length in seconds of the window over which SwingForce keeps the highest gesture
        /// progress.
        /// </summary>
        private readonly float swingduration = 0.2f;

        /// <summary>
        /// Set by the out-of-bounds and water penalties so that the next LookAt moves the disc back
        /// above the last good position.
        /// </summary>
        private bool resetDiscToLastGoodPosition;

        /// <summary>
        /// Non-null while a mandatory miss is pending. MandatoryMissed ignores further calls until
        /// LookAt moves the disc here and clears it.
        /// </summary>
        private Transform dropZone;

        private float currentAimLineRotationAngle = 0f;
        /// <summary>
        /// Aim angle captured at gesture time, so the sway that continues during the 0.2 s sampling
        /// delay does not change the throw direction.
        /// </summary>
        private float throwMomentAimRotation = 0f;

        private bool countMeters;

        private Vector3 latestThrowStartPoint;

        /// <summary>
        /// Finished throws, appended by RotateCoroutine and OnGameEnd; latestThrow holds the throw
        /// still in flight.
        /// </summary>
        public List<ThrowData> throws;
        private ThrowData latestThrow;


        /// <summary>
        /// Gate for swing gestures. It is cleared when a swing is recognised and set again when
        /// RotateCoroutine has lifted and aimed the disc.
        /// </summary>
        public bool canthrow = false;

        public AudioSource audiosource;
        public AudioClip throwClip;
        public AudioClip[] goalHitClips;
        public AudioClip waterClip;

        /// <summary>
        /// Swing strength written by SwingForce, capped at 7 there and raised to at least 3 by
        /// ThrowDisc.
        /// </summary>
        public float handmovespeed;

        void Start()
        {
            // Gestures

            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LeftOutwardSwing());
                GestureManager.instance.RegisterGesture(new RightOutwardSwing());
            }

            // The trail stays off until ThrowDisc turns it on for the flight.
            discTrail.enabled = false;
            canthrow = true;
            MibevikData.Instance.posenetSmoothFactor = 10f;

            // Find DiscGolf UI in standalone mode

            if (discGolfUI == null)
            {
                // Falls back to any DiscGolfUI in the scene and uses that object's Canvas as
                // gameCanvas.
                discGolfUI = FindObjectOfType<DiscGolfUI>();
                gameCanvas = discGolfUI.transform.GetComponent<Canvas>();
            }

            // Wait for setup if standalone mode

            StartCoroutine(ShowTutorialAfterSetup());
            // Kept hidden until StandaloneTutorial or StartGameDelayed enables it.
            gameCanvas.enabled = false;

            // First course start

            if (tracks == null || tracks.Length == 0)
            {
                // No courses, called from session system

                if (startArea != null)
                {
                    // Without tracks, the disc starts at startArea and faces it on the first
                    // reset.
                    discScript.latestLookAtArea = startArea;
                    disc.transform.position = startArea.transform.position;
                }
            }
            else
            {
                // Has courses

                discScript.latestLookAtArea = tracks[0].lookAtAreas[0];
                // The disc starts at the first look-at area of track 0.
                disc.transform.position = tracks[0].lookAtAreas[0].transform.position;

                // Starts at 1 so that only the first track stays active; GameEndingStandalone
                // activates the rest one at a time.
                for (int i = 1; i < tracks.Length; i++)
                {
                    tracks[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Setting tutorialShowing on the first frame blocks Update and gestures. The coroutine
        /// then polls once per frame until standaloneSetup reports a player, and only then shows
        /// the tutorial.
        /// </summary>
        private IEnumerator ShowTutorialAfterSetup()
        {
            tutorialShowing = true;

            while (!standaloneSetup.playerDetected)
            {
                yield return null;
            }

            ShowTutorial();
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new LeftOutwardSwing());
                GestureManager.instance.RemoveGesture(new RightOutwardSwing());
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// Does nothing during the tutorial or the hole-end sequence. Otherwise it updates the
        /// timer and live distance, sways the aim line while it is visible, and resets the disc
        /// when it comes to rest.
        /// </summary>
        void Update()
        {
            if (tutorialShowing)
            {
                return;
            }

            if (gameEnding)
            {
                return;
            }

            if (gameStarted)
            {
                discGolfUI.SetTimer(Time.time - startTime);
            }

            // Count meters from throw start point to current disc position

            if (gameStarted && countMeters)
            {
                // Straight-line distance from the launch point, truncated to whole meters; for
                // example, 12.9 is shown as 12.
                discGolfUI.SetDistance((int)Vector3.Distance(latestThrowStartPoint, disc.transform.position));
            }

            // Aim line

            if (gameStarted && discAimLine.enabled)
            {
                // On crossing a bound the angle is clamped and the direction flips. For example,
                // at 12.1 the angle becomes 12 and then moves down by 8·deltaTime each frame.
                if (currentAimLineRotationAngle < -maxAimLineRotationAngle)
                {
                    aimLineRotationDirection = 1f;
                    currentAimLineRotationAngle = -maxAimLineRotationAngle;
                }
                else if (currentAimLineRotationAngle > maxAimLineRotationAngle)
                {
                    aimLineRotationDirection = -1f;
                    currentAimLineRotationAngle = maxAimLineRotationAngle;
                }

                currentAimLineRotationAngle += aimLineSpeed * Time.deltaTime * aimLineRotationDirection;
                discAimPivot.localRotation = Quaternion.Euler(0f, currentAimLineRotationAngle, 0f);
            }

            // Disc at rest ready to reset

            if (discRB.velocity.magnitude < 0.01f && allowReset && discScript.enabled)
            {
                // Low velocity alone does not trigger a reset. allowReset must also be true, which
                // happens after a throw's hand fade ends, and discScript must be enabled, which
                // ResetDiscDelay restores 2 s after a penalty.
                LookAt();
                Rotate();
                // Limits this to one reset per rest; without it, every still frame would run
                // LookAt and start another RotateCoroutine.
                allowReset = false;
            }
        }

        /// <summary>
        /// During a hand fade, pushes the disc sideways: along -right after a right swing and along
        /// +right after a left swing. The push scales with speed and stops growing at 20 m/s. For
        /// example, at 10 m/s with a 0.02 s step it is 150·0.5·0.02 = 1.5.
        /// </summary>
        private void FixedUpdate()
        {
            // Extra force to negate throw spin
            if (rightHandFade)
            {
                if (discRB.velocity.magnitude > 0.01f)
                {
                    discRB.AddForce(150f * Mathf.Clamp01(discRB.velocity.magnitude * 0.05f) *
                        Time.fixedDeltaTime * (-disc.transform.right));
                }
            }

            if (leftHandFade)
            {
                if (discRB.velocity.magnitude > 0.01f)
                {
                    discRB.AddForce(150f * Mathf.Clamp01(discRB.velocity.magnitude * 0.05f) *
                        Time.fixedDeltaTime * disc.transform.right);
                }
            }
        }

        /// <summary>
        /// Counts one penalty throw and remembers where the disc must be dropped. It marks
        /// latestThrow, which is set only between ThrowDisc and the next rest.
        /// </summary>
        public void MandatoryMissed(Transform dropzone)
        {
            if (dropZone != null)
            {
                return;
            }

            dropZone = dropzone;
            throwsDone++;
            latestThrow.penalty = true;
            discGolfUI.ShowMandoMiss();
        }

        /// <summary>
        /// Freezes the disc, adds one throw, and flags the current throw as out of bounds with a
        /// penalty. The next reset moves the disc back to its last good position once
        /// ResetDiscDelay has re-enabled discScript.
        /// </summary>
        public void DiscOutOfBounds()
        {
            Debug.Log("Out of bounds");

            discRB.isKinematic = true;
            resetDiscToLastGoodPosition = true;
            discScript.ThrowEnd();

            discGolfUI.ShowPenalty();
            throwsDone++;
            latestThrow.outOfBounds = true;
            latestThrow.penalty = true;

            StartCoroutine(ResetDiscDelay());
        }

        /// <summary>
        /// Applies the same penalty as DiscOutOfBounds. It also adds a splash effect that is
        /// destroyed after 5 s, plays a sound, and sinks the frozen disc by 0.2 units.
        /// </summary>
        public void DiscInWater(Vector3 contactPoint)
        {
            GameObject splashParticle = Instantiate(splashParticlePrefab);
            splashParticle.transform.position = contactPoint;
            Destroy(splashParticle, 5f);
            audiosource.PlayOneShot(waterClip);

            discRB.isKinematic = true;
            disc.transform.position = disc.transform.position - Vector3.up * 0.2f;
            resetDiscToLastGoodPosition = true;
            discScript.ThrowEnd();

            discGolfUI.ShowPenalty();
            throwsDone++;
            latestThrow.outOfBounds = true;
            latestThrow.penalty = true;

            StartCoroutine(ResetDiscDelay());
        }

        private IEnumerator ResetDiscDelay()
        {
            yield return new WaitForSeconds(2f);

            discScript.enabled = true;
        }

        /// <summary>
        /// Reads the named gesture's progress every frame for swingduration and keeps the highest
        /// value. The result is capped at 7 and stored in handmovespeed, where the throw coroutines
        /// read it after their own 0.2 s wait.
        /// </summary>
        private IEnumerator SwingForce(string gesturename)
        {
            // Get gesture strength
            float swingForce = GestureManager.instance.GetGestureProgress(gesturename);

            // Set timer + get max swing force value
            float timer = 0f;
            while (timer < swingduration)
            {
                timer += Time.deltaTime;

                float gestureProgress = GestureManager.instance.GetGestureProgress(gesturename);

                if (gestureProgress > swingForce)
                {
                    swingForce = gestureProgress;
                }

                yield return null;
            }

            // Limit swing max
            if (swingForce > 7f)
            {
                swingForce = 7f;
            }

            handmovespeed = swingForce;
        }

        /// <summary>
        /// Reacts only to the two outward-swing gesture names, and only while canthrow is true.
        /// Clearing canthrow at once keeps a second swing from starting another throw before the
        /// disc is set up again.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (tutorialShowing)
            {
                return;
            }

            if (!canthrow) return;

            switch (gesture.Name)
            {
                case "leftoutwardswing":
                    StartCoroutine(CalculateHandSpeedWithDelayLeft());
                    canthrow = false;
                    break;

                case "rightoutwardswing":
                    StartCoroutine(CalculateHandSpeedWithDelayRight());
                    canthrow = false;
                    break;

                default:
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        /// <summary>
        /// Captures the aim angle, waits 0.2 s while SwingForce samples, then starts the right-hand
        /// fade and throws. The fade also reopens the at-rest reset when it ends.
        /// </summary>
        public IEnumerator CalculateHandSpeedWithDelayRight()
        {
            StartCoroutine(SwingForce("rightoutwardswing"));
            throwMomentAimRotation = currentAimLineRotationAngle;

            yield return new WaitForSeconds(0.2f);

            Debug.Log("Right: " + handmovespeed.ToString());

            StartCoroutine(RightHandFade());
            ThrowDisc();
        }

        /// <summary>
        /// Same sequence as the right-hand version, using the left swing gesture and the left-hand
        /// fade.
        /// </summary>
        public IEnumerator CalculateHandSpeedWithDelayLeft()
        {
            StartCoroutine(SwingForce("leftoutwardswing"));
            throwMomentAimRotation = currentAimLineRotationAngle;

            yield return new WaitForSeconds(0.2f);

            Debug.Log("Left: " + handmovespeed.ToString());

            StartCoroutine(LeftHandFade());
            ThrowDisc();
        }

        /// <summary>
        /// Places the disc for the next throw. A pending drop zone takes priority; otherwise a
        /// penalty puts the disc 0.5 units above its last good position. The disc then faces the
        /// latest look-at point, is frozen, and its trail is hidden.
        /// </summary>
        private void LookAt()
        {
            // Stop counting meters
            countMeters = false;

            // Errored throw

            if (dropZone != null)
            {
                disc.transform.position = dropZone.position;

                if (!discScript.enabled)
                {
                    discScript.enabled = true;
                }

                // Clearing this flag stops the last-good-position branch below from moving the
                // disc away from the drop zone.
                resetDiscToLastGoodPosition = false;
                dropZone = null;
            }

            if (resetDiscToLastGoodPosition)
            {
                // The 0.5-unit lift places the disc above the ground at the recorded spot.
                disc.transform.position = discScript.GetLastGoodPosition() + Vector3.up * 0.5f;
                resetDiscToLastGoodPosition = false;

                if (!discScript.enabled)
                {
                    discScript.enabled = true;
                }
            }

            // Look

            if (discScript.latestLookAtArea != null)
            {
                disc.transform.LookAt(discScript.latestLookAtArea.lookAtPoint);
            }

            discRB.isKinematic = true;
            discTrail.enabled = false;

            discScript.ThrowEnd();
        }

        private void Rotate()
        {
            StartCoroutine(RotateCoroutine());
        }

        /// <summary>
        /// Stores the finished throw in throws and waits 1 s. Over the next second it lifts the
        /// disc 1.2 units and tilts it for aiming, then shows the aim line and allows a new throw.
        /// </summary>
        private IEnumerator RotateCoroutine()
        {
            // Disable meters count
            countMeters = false;

            // Finish throw route & add it to throws list
            if (latestThrow != null)
            {
                latestThrow.endPoint = disc.transform.position;
                latestThrow.distance = Vector3.Distance(latestThrow.startPoint, latestThrow.endPoint);
                throws.Add(latestThrow);
                latestThrow = null;
            }

            yield return new WaitForSeconds(1f);

            discRB.isKinematic = true;

            float transitionTime = 1f;
            float timer = 0f;

            Quaternion startRotation = disc.transform.localRotation;

            float lookUpAngleAdjustment = -10f;

            // Only goal areas change the tilt. Within 20 units of the basket the tilt is 0, and
            // beyond that it moves toward -10 degrees, reaching it at 50. For example, at 35 units
            // the factor is (35-20)/30 = 0.5, giving -5. Lerp clamps, so anything farther than 50
            // stays at -10, as do non-goal areas.
            if (discScript.latestLookAtArea != null && discScript.latestLookAtArea.goal)
            {
                float distanceToBasket = Vector3.Distance(disc.transform.position, discScript.latestLookAtArea.lookAtPoint.position);

                if (distanceToBasket < 20f)
                {
                    lookUpAngleAdjustment = 0f;
                }
                else
                {
                    lookUpAngleAdjustment = Mathf.Lerp(0f, -10f, (distanceToBasket - 20f) / 30f);
                }
            }

            Debug.Log("Look up angle adjust: " + lookUpAngleAdjustment.ToString());

            float lookUpAngle = disc.transform.localRotation.eulerAngles.x + lookUpAngleAdjustment;

            Debug.Log("Actual look up angle: " + lookUpAngle.ToString());

            Quaternion targetRotation = Quaternion.Euler(lookUpAngle, disc.transform.localRotation.eulerAngles.y, 0f);

            Vector3 startPosition = disc.transform.position;
            Vector3 targetPosition = new Vector3(disc.transform.position.x, disc.transform.position.y + 1.2f, disc.transform.position.z);

            MainCamera();

            while (timer < transitionTime)
            {
                timer += Time.deltaTime;

                // Ease-out curve: sin(π·t/2) gives about 0.71 at t = 0.5 and 1 at t = 1. Past 1 s
                // the value falls again, which is why the final pose is set explicitly after the
                // loop.
                float percent = Mathf.Sin(Mathf.PI * timer * 0.5f);

                disc.transform.position = Vector3.Lerp(startPosition, targetPosition, percent);
                disc.transform.localRotation = Quaternion.Lerp(startRotation, targetRotation, percent);

                yield return null;
            }

            disc.transform.position = targetPosition;
            disc.transform.localRotation = targetRotation;

            // Enable aim line
            discAimLine.enabled = true;
            // The aim line starts almost flat along x, and DiscAimLineGrow widens it.
            discAimLine.transform.localScale = new Vector3(0.01f, 1f, 1f);
            StartCoroutine(DiscAimLineGrow());

            discGolfUI.SetDistance(0);

            // The throw number bounces only after at least one throw; 0 is shown without
            // animation.
            if (throwsDone > 0)
            {
                discGolfUI.SetThrowNumber(throwsDone);
            }
            else
            {
                discGolfUI.SetThrowNumber(throwsDone, false);
            }

            // Throws are allowed only after the disc is lifted and aimed.
            canthrow = true;
        }

        /// <summary>
        /// The x scale of 2·timer reaches 1 at 0.5 s. It is set to one afterwards because the last
        /// frame can overshoot.
        /// </summary>
        private IEnumerator DiscAimLineGrow()
        {
            float timer = 0f;
            float duration = 0.5f;

            while (timer < duration)
            {
                timer += Time.deltaTime;
                discAimLine.transform.localScale = new Vector3(timer * 2f, 1f, 1f);
                yield return null;
            }

            discAimLine.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Uses unscaled time: the fade starts 0.5 s after the throw and lasts 1 s. Until
        /// allowReset is set at the end, a disc that stops early is not reset.
        /// </summary>
        private IEnumerator RightHandFade()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            rightHandFade = true;

            yield return new WaitForSecondsRealtime(1f);
            rightHandFade = false;
            allowReset = true;
        }

        private IEnumerator LeftHandFade()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            leftHandFade = true;

            yield return new WaitForSecondsRealtime(1f);
            leftHandFade = false;
            allowReset = true;
        }

        /// <summary>
        /// Starts a new ThrowData and the live distance counter, unfreezes the body, turns the disc
        /// by the captured aim angle and launches it. It then counts the throw and switches to the
        /// throw camera.
        /// </summary>
        private void ThrowDisc()
        {
            // Throw start: Enable counting & save throw start point
            countMeters = true;
            latestThrowStartPoint = disc.transform.position;

            latestThrow = new ThrowData();
            latestThrow.startPoint = latestThrowStartPoint;
            latestThrow.ticks = System.DateTime.UtcNow.Ticks;

            discRB.isKinematic = false;
            discAimLine.enabled = false;

            audiosource.PlayOneShot(throwClip);
            // With the minimum of 3 and the cap of 7 from SwingForce, the impulse below ranges
            // from 7.5 to 17.5.
            if (handmovespeed < 3) handmovespeed = 3f;

            discScript.ThrowStart();

            // Add aim line direction when throwing
            discRB.transform.Rotate(new Vector3(0f, throwMomentAimRotation, 0f));

            // forward is read after the aim rotation, so the sway angle bends the launch
            // direction.
            discRB.AddForce(disc.transform.forward * Mathf.Abs(handmovespeed * 2.5f), ForceMode.Impulse);
            discTrail.enabled = true;

            throwsDone++;

            ThrowCamera();
        }

        /// <summary>
        /// Each camera helper leaves at most one of the three virtual cameras active;
        /// DisableCameras turns all three off before a hole camera is shown.
        /// </summary>
        private void ThrowCamera()
        {
            virtualCamMain.SetActive(false);
            virtualCamMap.SetActive(false);
            virtualCamThrow.SetActive(true);
        }

        private void MainCamera()
        {
            virtualCamThrow.SetActive(false);
            virtualCamMap.SetActive(false);
            virtualCamMain.SetActive(true);
        }

        private void MapCamera()
        {
            virtualCamThrow.SetActive(false);
            virtualCamMain.SetActive(false);
            virtualCamMap.SetActive(true);
        }

        private void DisableCameras()
        {
            virtualCamThrow.SetActive(false);
            virtualCamMain.SetActive(false);
            virtualCamMap.SetActive(false);
        }

        /// <summary>
        /// Gets the minigame canvas from UIController the first time. Without a canvas it runs the
        /// standalone tutorial; with one it runs the looping session tutorial plus a checker that
        /// starts the game when the player closes it.
        /// </summary>
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            if (minigameCanvas == null)
            {
                StartCoroutine(StandaloneTutorial());
            }
            else
            {
                StartCoroutine(Tutorial());
                StartCoroutine(TutorialCloseChecker());
            }
        }

        /// <summary>
        /// Shows the tutorial view for 3 s, then prepares the disc and starts the clock 1.5 s
        /// later. tutorialShowing stays true until then, so Update does not also reset the disc.
        /// </summary>
        private IEnumerator StandaloneTutorial()
        {
            tutorialShowing = true;
            yield return null;

            gameCanvas.enabled = true;

            discGolfUI.SetDistance(0);
            discGolfUI.tutorialView.SetActive(true);
            yield return new WaitForSeconds(3f);
            discGolfUI.tutorialView.SetActive(false);

            discGolfUI.SetThrowNumber(0, false);
            discGolfUI.standalonePoseView.SetActive(true);
            LookAt();
            Rotate();
            // Blocks the at-rest reset until a throw's hand fade reopens it.
            allowReset = false;
            yield return new WaitForSeconds(1.5f);

            startTime = Time.time;
            gameStarted = true;

            tutorialShowing = false;
        }

        /// <summary>
        /// Shows the instructions again and replays the voice every 4 s of real time. The loop ends
        /// only when StartGame stops all coroutines.
        /// </summary>
        private IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Sauna");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_DISCGOLF"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_DISCGOLF_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("Discgolf_Tutorial");
                minigameCanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4f);
            }
        }

        /// <summary>
        /// Waits one frame, then polls the canvas each frame while the tutorial is showing.
        /// </summary>
        private IEnumerator TutorialCloseChecker()
        {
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

        /// <summary>
        /// Stopping every coroutine ends the tutorial loop and the checker before the delayed start
        /// begins.
        /// </summary>
        public void StartGame()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        /// <summary>
        /// Requires a minigame canvas. Unlike the standalone path, it does not call LookAt; Rotate
        /// lifts the disc from where Start placed it, and the clock starts 1.5 s later.
        /// </summary>
        private IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();

            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.HideCornerExercise();

            discGolfUI.SetThrowNumber(0, false);

            Rotate();
            allowReset = false;
            yield return new WaitForSeconds(1.5f);

            gameCanvas.enabled = true;

            startTime = Time.time;
            gameStarted = true;

            tutorialShowing = false;
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Called from DiscGolfTrack goal trigger and finishes loaded track
        /// </summary>
        public void OnGameEnd()
        {
            // Guards against repeated goal triggers; gameEnding stays true until
            // GameEndingStandalone starts the next hole.
            if (gameEnding)
            {
                return;
            }

            gameEnding = true;

            gameStarted = false;

            discGolfUI.SetThrowNumber(throwsDone, false);

            discRB.isKinematic = true;

            MapCamera();

            // Defaults to the track index and is replaced by the track's holeNumber when a throw
            // was still pending. ShowTrackEnd displays it plus one, so index 0 shows as hole 1.
            int trackHole = currentTrack;
            bool hasCourses = tracks != null && tracks.Length > 0;

            // Finish last throw
            if (latestThrow != null)
            {
                latestThrow.endPoint = disc.transform.position;
                latestThrow.distance = Vector3.Distance(latestThrow.startPoint, latestThrow.endPoint);

                if (hasCourses)
                {
                    latestThrow.courseNumber = tracks[currentTrack].courseId;
                    latestThrow.holeNumber = tracks[currentTrack].holeNumber;
                    trackHole = tracks[currentTrack].holeNumber;
                }

                throws.Add(latestThrow);

                if (DiscGolfData.isCreated)
                {
                    DiscGolfData.Instance.AddThrow(latestThrow);
                }

                latestThrow = null;
            }

            // Stops pending reset and rotation coroutines so they don't move the disc during the
            // hole-end sequence; a hand fade stopped midway leaves its side force off.
            StopAllCoroutines();
            rightHandFade = false;
            leftHandFade = false;

            // Record hole results

            trackCompleteTime = Time.time - startTime;

            // Only track game so session can have more tracks
            if (DiscGolfData.isCreated && hasCourses)
            {
                // Sent only when tracks exist; the throw count includes penalty throws.
                DiscGolfData.Instance.AddHoleResult(new HoleResult()
                {
                    throws = throwsDone,
                    time = trackCompleteTime,
                    courseNumber = tracks[currentTrack].courseId,
                    holeNumber = trackHole,
                    ticks = System.DateTime.UtcNow.Ticks
                });
            }

            discGolfUI.ShowTrackEnd(throwsDone, trackCompleteTime, trackHole + 1);

            // The integer Random.Range excludes its upper bound, so any clip in the array can be
            // chosen; the array must not be empty.
            audiosource.PlayOneShot(goalHitClips[Random.Range(0, goalHitClips.Length)]);

            // Standalone next track; without courses the session system gets its minigame back
            if (!hasCourses)
            {
                // Session path, which needs minigameCanvas for the end screen.
                StartCoroutine(GameEnding());
            }
            else
            {
                StartCoroutine(GameEndingStandalone());
            }
        }

        /// <summary>
        /// Shows the end screen and stars for points, closes the canvas 3 s later, and reports
        /// points to a GenericMinigameManager if the scene has one.
        /// </summary>
        private IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            yield return new WaitForSeconds(3f);
            minigameCanvas.DisableCanvas();

            FindObjectOfType<GenericMinigameManager>()?.MinigameEnd(points);
        }

        /// <summary>
        /// After 5 s, moves on to the next track. Past the last track it may show the course
        /// summary for 180 s, then loads the named next scene or build index 1. Otherwise it swaps
        /// the active tracks, resets the count and UI, places the disc, may show the hole camera
        /// for 2.5 s, then aims and restarts the clock.
        /// </summary>
        private IEnumerator GameEndingStandalone()
        {
            yield return new WaitForSeconds(5f);

            currentTrack++;

            if (currentTrack >= tracks.Length)
            {
                DiscGolfCourseInfo courseInfo = FindObjectOfType<DiscGolfCourseInfo>();

                if (courseInfo != null && courseInfo.courseEnd)
                {
                    // currentTrack has already moved past the end, so minus one is the hole just
                    // finished.
                    discGolfUI.ShowCourseEnd(tracks[currentTrack - 1].courseId);
                    yield return new WaitForSeconds(180f);
                }

                if (courseInfo != null && courseInfo.nextCourseScene != null && courseInfo.nextCourseScene.Length > 0)
                {
                    SceneManager.LoadScene(courseInfo.nextCourseScene);
                }
                else
                {
                    SceneManager.LoadScene(1);
                }

                yield break;
            }

            tracks[currentTrack - 1].gameObject.SetActive(false);
            tracks[currentTrack].gameObject.SetActive(true);

            // Reset hole & throws

            throwsDone = 0;

            discGolfUI.SetThrowNumber(0, false);
            discGolfUI.SetDistance(0);
            discGolfUI.standalonePoseView.SetActive(true);
            discGolfUI.trackEndView.SetActive(false);

            discScript.latestLookAtArea = tracks[currentTrack].lookAtAreas[0];
            disc.transform.position = tracks[currentTrack].lookAtAreas[0].transform.position;
            LookAt();

            // Show hole camera and then rotate to target

            allowReset = false;

            yield return new WaitForSeconds(0.5f);

            if (tracks[currentTrack].holeCam != null)
            {
                DisableCameras();
                tracks[currentTrack].holeCam.SetActive(true);
                yield return new WaitForSeconds(2.5f);
                tracks[currentTrack].holeCam.SetActive(false);
            }

            MainCamera();

            Rotate();
            yield return new WaitForSeconds(0.5f);

            // Hole start

            startTime = Time.time;

            // Cleared last, so that Update and a new goal trigger act only once the next hole is
            // fully set up.
            gameEnding = false;
            gameStarted = true;
        }
    }
}
