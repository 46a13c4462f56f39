using System;
using System.Collections;
using System.Collections.Generic;
using PriteFen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Mibelia
{
    /// <summary>
    /// Listens for the high-throw gestures, turns each one into a dart throw while a game is
    /// running, and scores hits by their distance from the centre. A game ends after the last dart
    /// lands or after the timeout.
    /// </summary>
    public class DartThrowMinigame : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Counted in seconds from gameStartTime. When it runs out, FixedUpdate resets
        /// gameStartTime so the end sequence starts only once per period.
        /// </summary>
        private readonly float gameTimeoutDuration = 180f;
        public AudioSource dartAudio;
        public GameObject dartHitParticlePrefab;
        public GameObject dartPrefab;
        public Transform dartsParent;
        public GameObject dartIconsLayout;
        public List<Transform> dartIcons;
        public Sprite tutorialCustomImage;
        public Transform aimLine;
        public RectTransform cornerPoseWindow;
        public Transform throwPosition;
        private Quaternion throwPositionStartRotation;

        public TextMeshProUGUI notificationText;
        public TextMeshProUGUI pointsText;

        public int points;
        private float gameStartTime;
        private bool tutorialShowing;
        private bool gamePlaying;

        private Queue<Vector3> rightHandMovement;
        private Queue<Vector3> leftHandMovement;

        private float lastThrowTime = 0f;
        private bool latestThrowRight = true;

        /// <summary>
        /// The icons in dartIconsLayout are trimmed to this count in Start. After that,
        /// dartIcons.Count is the real dart limit.
        /// </summary>
        private int maxDarts = 5;
        private bool lineAim = true;
        private float maxAimLineRotationAngle = 20f;
        private float aimLineRotationDirection = 1f;
        private float aimLineSpeed = 10f;

        private int dartNumber = 0;

        private PoseNetPoseDecoder poseNet;

        public bool standalone;
        private UIMinigameCanvas minigameCanvas;
        private float currentAimLineRotationAngle = 0f;

        private void Awake()
        {
            if (UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
        }

        // Start is called before the first frame update
        private void Start()
        {
            // if gesture manager is available, register DartThrowMinigame as a gesture listener and
            // register the required gestures.
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
            }

            // if the launcher is running in autonomous mode (without the need to send data back to the core loop)
            // ensure that the posenet is running and the pose manager is calibrated.
            if (standalone)
            {
                if (!poseNet)
                {
                    poseNet = FindObjectOfType<PoseNetPoseDecoder>();
                }

                poseNet.LaunchPoseNet(-1);
                
                if (GenericPoseManager.instance != null)
                {   
                    GenericPoseManager.instance.Recalibrate();
                }
            }

            // initialize left and right arm movement queues with desired window size
            rightHandMovement = new Queue<Vector3>(50);
            // Both queues hold at most 50 wrist samples, one per FixedUpdate, and FixedUpdate
            // keeps that cap.
            leftHandMovement = new Queue<Vector3>(50);

            // ThrowDart and GetThrowDirection change throwPosition.rotation when aiming, so the
            // starting rotation is kept here and restored after every throw.
            throwPositionStartRotation = throwPosition.rotation;

            dartIcons = new List<Transform>();

            // initialize dart icons and make sure only 'maxDarts' number of them are kept
            foreach (Transform dartIconHolder in dartIconsLayout.transform)
            {
                dartIcons.Add(dartIconHolder);
            }

            // Hides and drops the icons past maxDarts. With 7 children and maxDarts 5, the last
            // two are removed and five darts remain.
            while (dartIcons.Count > maxDarts)
            {
                dartIcons[maxDarts].gameObject.SetActive(false);
                dartIcons.RemoveAt(maxDarts);
            }

            // Standalone mode starts by showing tutorial, otherwise tutorial start is awaited externally (via ShowTutorial())
            if (standalone)
            {
                ShowTutorial();
            }
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                // New gesture instances are passed here, so removal relies on how the gesture
                // manager matches gestures, since these are not the same objects that were
                // registered.
                GestureManager.instance.RemoveGesture(new HighThrowRightGesture());
                GestureManager.instance.RemoveGesture(new HighThrowLeftGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        // Update is called once per frame
        private void Update()
        {
            // The aim line rotates left and right to aim
            if (lineAim)
            {
                // if the angle exceeds the limit, reverse direction
                if (currentAimLineRotationAngle < -maxAimLineRotationAngle)
                {
                    // The angle is clamped back to the limit as well as reversed, so an overshoot
                    // from a long frame cannot build up past ±maxAimLineRotationAngle.
                    aimLineRotationDirection = 1f;
                    currentAimLineRotationAngle = -maxAimLineRotationAngle;
                }
                else if (currentAimLineRotationAngle > maxAimLineRotationAngle)
                {
                    aimLineRotationDirection = -1f;
                    currentAimLineRotationAngle = maxAimLineRotationAngle;
                }

                // add current speed to angle
                currentAimLineRotationAngle += aimLineSpeed * Time.deltaTime * aimLineRotationDirection;

                // update rotation of the aimline
                aimLine.localRotation = Quaternion.Euler(-10f, currentAimLineRotationAngle, 0);
            }
        }

        private void FixedUpdate()
        {
            // if dart minigame has been started and has been running for longer than timeout duration, end the game
            if (gameStartTime != 0 && Time.time - gameStartTime > gameTimeoutDuration)
            {
                gameStartTime = Time.time;
                OnGameEnd();
            }

            // if left and right hand movement queues are full, dequeue the first items.
            if (GenericPoseManager.instance.UserDetected)
            {
                // The oldest sample is dropped before a new one is added, so each queue stays at
                // 50 and covers the last 50 physics steps.
                if (rightHandMovement.Count >= 50)
                {
                    rightHandMovement.Dequeue();
                }

                if (leftHandMovement.Count >= 50)
                {
                    leftHandMovement.Dequeue();
                }

                rightHandMovement.Enqueue(GestureManager.instance.poseManager.Pose
                    .joints[(int)Joints.RightHand].position.ToVector3());
                leftHandMovement.Enqueue(GestureManager.instance.poseManager.Pose
                    .joints[(int)Joints.LeftHand].position.ToVector3());
            }
        }

        private void OnGameEnd()
        {
            StartCoroutine(GameEnding());
        }

        private IEnumerator GameEnding()
        {
            // Leaves time for the last dart's hit feedback to show before the end screen opens.
            yield return new WaitForSeconds(3f);

            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            notificationText.text = "";

            AudioController.instance.PlayLocalizedVoice("Minigame_Over");

            yield return new WaitForSeconds(3f);

            if (standalone)
            {
                notificationText.text = "Game will Reset";

                yield return new WaitForSeconds(2f);

                notificationText.text = "";
                ResetGame();
            }
            else
            {
                minigameCanvas.DisableCanvas();
                // tell the minigame manager that the minigame has ended and set exercise complete
                GetComponent<DartThrowManager>().MinigameEnd(points);
            }
        }

        /// <summary>
        /// Deletes all darts from game and resets game points and dart icons
        /// </summary>
        private void ResetGame()
        {
            // remove all darts from the game
            for (int i = dartsParent.childCount - 1; i >= 0; i--)
            {
                Destroy(dartsParent.GetChild(i).gameObject);
            }

            // activate all dart icons
            for (int i = 0; i < dartIcons.Count; i++)
            {
                dartIcons[i].gameObject.SetActive(true);
            }

            // reset dart count and points
            dartNumber = 0;
            points = 0;
            pointsText.text = "0";

            if (lineAim)
            {
                aimLine.gameObject.SetActive(true);
            }

            gameStartTime = Time.time;
        }

        // Show the tutorial, also enables minigame canvas if it is not enabled already
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            // ShowTutorial may run before Awake found a canvas, so the canvas is looked up again
            // first. If there is still no UIController, minigameCanvas stays null.
            minigameCanvas.EnableCanvas();

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }


        /// <summary>
        /// Check for external input to close the tutorial
        /// </summary>
        private IEnumerator TutorialCloseChecker()
        {
            // Waits one frame so the Tutorial coroutine has set tutorialShowing to true before the
            // loop reads it.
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
        /// Plays the dart minigame tutorial animations
        /// </summary>
        private IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.OpenTutorial();

            minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_DART_GAME"));

            // pose estimation sample
            minigameCanvas.ShowTutorialExerciseInstruction();
            minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_THROW_DART"));
            minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("DartThrow");

            yield return new WaitForSecondsRealtime(0.5f);

            AudioController.instance.PlayLocalizedVoice("Darts_Throw");

            // pause for a few seconds before looping the tutorial
            yield return new WaitForSecondsRealtime(3.5f);

            // The tutorial anims are played in a loop until cancelled
            while (true)
            {
                minigameCanvas.ShowTutorialCustomImage(tutorialCustomImage);
                yield return new WaitForSecondsRealtime(4f);

                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);

                // pose estimation sample
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_THROW_DART"));
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("DartThrow");

                yield return new WaitForSecondsRealtime(4f);
            }
        }

        public void StartGame()
        {
            // Stops the tutorial loop and the close checker, and also any dart icon animation or
            // end sequence that is still running.
            StopAllCoroutines();
            tutorialShowing = false;

            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenGameScreen();

            minigameCanvas.HideHearts();
            minigameCanvas.HideTimer();
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_THROW_DART"));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("DartThrow");

            gameStartTime = Time.time;
            gamePlaying = true;

            notificationText.text = "";

            if (lineAim)
            {
                aimLine.gameObject.SetActive(true);
            }
            else
            {
                aimLine.gameObject.SetActive(false);
            }

            // Backdates the last throw by 0.75 s against the 1.5 s cooldown, so the first throw is
            // accepted only after 0.75 s of play.
            lastThrowTime = Time.time - 0.75f;
        }

        /// <summary>
        /// Handles instantiation of a thrown dart.
        /// It also keeps track of how many darts are left and ends the game accordingly
        /// </summary>
        private void ThrowDart()
        {
            if (tutorialShowing)
            {
                return;
            }

            if (!gamePlaying)
            {
                return;
            }

            // Throws are at least 1.5 s apart. lastThrowTime is updated before the dart count is
            // checked, so a rejected throw at the limit still restarts the cooldown.
            if (lastThrowTime != 0 && Time.time - lastThrowTime < 1.5f)
            {
                return;
            }

            lastThrowTime = Time.time;

            // Icons are used from the end of the list. With 5 icons, the first throw animates
            // index 4 and the fifth throw animates index 0.
            if (dartNumber >= dartIcons.Count)
            {
                return;
            }

            if (latestThrowRight)
            {
                if (GameEventManager.instance != null)
                {
                    GameEventManager.instance.AddEvent(MibevikEvent.ExerciseHighThrowRight, "");
                }
            }
            else
            {
                if (GameEventManager.instance != null)
                {
                    GameEventManager.instance.AddEvent(MibevikEvent.ExerciseHighThrowLeft, "");
                }
            }

            StartCoroutine(DartIconAnimation(dartIcons[dartIcons.Count - 1 - dartNumber]
                .GetComponentInChildren<Image>().transform));
            dartNumber++;

            var dart = Instantiate(dartPrefab);
            dart.transform.position = throwPosition.position;
            var throwDirection = GetThrowDirection();

            dart.transform.SetParent(dartsParent);

            // The impulse is scaled to 0.7 of the unit direction. A small random torque makes each
            // flight wobble differently.
            dart.GetComponent<Rigidbody>().AddForce(throwDirection * 0.7f, ForceMode.Impulse);
            dart.GetComponent<Rigidbody>().AddTorque(new Vector3(Random.Range(-0.2f, 0.2f), 0, Random.Range(-0.5f, 0.5f)));

            if (lineAim)
            {
                aimLine.gameObject.SetActive(false);
            }

            // reset the rotation of the throw position after a throw now that we have potentially played with it for aiming
            throwPosition.rotation = throwPositionStartRotation;
        }

        /// <summary>
        /// Animates the dart icons
        /// </summary>
        private IEnumerator DartIconAnimation(Transform imageTransform)
        {
            var animationTime = 0f;
            var animationDuration = .5f;
            var targetScale = new Vector3(.01f, .01f, .01f);

            var startRotation = imageTransform.localRotation;
            var targetRotation = Quaternion.Euler(0f, 0f, 120f);

            var r = 0f;

            // Scales the icon down and rotates it over 0.5 s of frame time. It then hides the
            // icon's holder and restores the image's scale and rotation, so ResetGame only has to
            // reactivate the holder.
            while (animationTime < animationDuration)
            {
                r = animationTime / animationDuration;

                imageTransform.localScale = Vector3.Lerp(Vector3.one, targetScale, r);
                imageTransform.localRotation = Quaternion.Lerp(startRotation, targetRotation, r);

                animationTime += Time.deltaTime;
                yield return null;
            }

            imageTransform.parent.gameObject.SetActive(false);
            imageTransform.localScale = Vector3.one;
            imageTransform.localRotation = startRotation;
        }

        /// <summary>
        /// Return the direction in which the dart should be thrown based on the desired line aim or
        /// the user's pose. If aim line is off, only considers the direction the user's wrist moves. </summary>
        private Vector3 GetThrowDirection()
        {
            if (lineAim)
            {
                // tilt the start direction relative to the aim line and add a random tilt
                throwPosition.rotation = Quaternion.Euler(
                    throwPosition.rotation.eulerAngles.x + MibevikMath.RandomGaussian(-15f, 15f),
                    currentAimLineRotationAngle,
                    0f);
                
                var signedTiltLimit = 1f;

                return MibevikMath.GetPointOnUnitSphereCap(throwPosition.rotation, signedTiltLimit);
            }

            // get hand movement direction
            var direction = GetHandDirection(latestThrowRight);

            // Only the sideways (x) part of the wrist movement sets the yaw, measured against a
            // unit forward step. An x of 1 gives about 45° before the clamp.
            var signedAngle = Vector3.SignedAngle(Vector3.forward, new Vector3(direction.x, 0f, 1f), Vector3.up);
            var tiltAngle = 1f;

            if (latestThrowRight)
            {
                // Nudges a right-hand throw 1° one way and a left-hand throw 1° the other way.
                signedAngle += tiltAngle;
            }
            else
            {
                signedAngle -= tiltAngle;
            }

            // clamp the angle within 15 degrees left or right from forward
            signedAngle = Mathf.Clamp(signedAngle, -15f, 15f);

            // Set the rotation of the throw position based on the angle
            throwPosition.rotation = Quaternion.Euler(
                throwPosition.rotation.eulerAngles.x + MibevikMath.RandomGaussian(-15f, 15f),
                signedAngle,
                0);

            // Hand-aimed throws get a wider cap, 3 against 1 for line aim, so they spread more.
            var signedTiltLimit2 = 3f;

            return MibevikMath.GetPointOnUnitSphereCap(throwPosition.rotation, signedTiltLimit2);
        }

        /// <summary>
        /// Calculates the wrist direction for desired arm from existing
        /// movement queues.
        /// </summary>
        /// <returns> Vector3 representing hand direction </returns>
        private Vector3 GetHandDirection(bool right)
        {
            Vector3[] handMovement;

            if (right)
            {
                handMovement = rightHandMovement.ToArray();
            }
            else
            {
                handMovement = leftHandMovement.ToArray();
            }

            // Takes the movement from the sample one third into the window to the newest one. An
            // empty queue would throw an exception here. With 50 samples this is index 49 minus
            // index 16.
            return handMovement[handMovement.Length - 1] - handMovement[handMovement.Length / 3];
        }

        /// <summary>
        /// Called when a thrown dart hits a part of the board that doesn't give points.
        /// Also checks if all darts have been thrown.
        /// </summary>
        public void DartMiss()
        {
            notificationText.text = LocalizationManager.instance.GetText("I_DART_MISS");

            // The dart count was raised when the dart was thrown, so once it equals the icon count
            // this miss was the last dart.
            if (dartNumber >= dartIcons.Count)
            {
                OnGameEnd();
                return;
            }

            if (lineAim)
            {
                aimLine.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Called when a thrown dart hits a point-giving place on the board.
        /// Also checks if all darts have been thrown.
        /// </summary>
        /// <param name="distance"> used for calculating the amount of points granted. </param>
        /// <param name="hitPoint"> instantiates a particle effect on this point. </param>
        public void DartHitDistance(float distance, Vector3 hitPoint)
        {
            dartAudio.Play();

            // Points drop by one for each 0.1 of distance, with a minimum of 1. A distance of 0.25
            // gives 10 - 2 = 8, and 1.5 gives 1.
            var hitPoints = 10 - (int)(distance * 10f);

            if (hitPoints < 1)
            {
                hitPoints = 1;
            }

            notificationText.text = string.Format("+{0}", hitPoints.ToString());
            points += hitPoints;

            pointsText.text = points.ToString();

            // The last hit ends the game before the particle effect spawns, so the final dart
            // shows no hit effect.
            if (dartNumber >= dartIcons.Count)
            {
                OnGameEnd();
                return;
            }

            if (dartHitParticlePrefab != null)
            {
                var particle = Instantiate(dartHitParticlePrefab);
                particle.transform.position = hitPoint;
                Destroy(particle, 5f);
            }

            if (lineAim)
            {
                aimLine.gameObject.SetActive(true);
            }
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Sets which hand threw before ThrowDart runs, because the event type and the
            // hand-based aim read latestThrowRight.
            switch (gesture.Name)
            {
                case "highthrowright":
                    latestThrowRight = true;
                    ThrowDart();
                    break;
                case "highthrowleft":
                    latestThrowRight = false;
                    ThrowDart();
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            // not needed
        }
    }
}
