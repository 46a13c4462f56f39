/*
 * Runs a ring toss driven by low-throw gestures. While play is on, an aim line sweeps back and
 * forth. A completed throw gesture launches the ring along the line with a physics impulse, and
 * RingReset puts it back after 3 seconds and uses up one throw. RingthrowRing adds 10 points when
 * the ring enters a scoring trigger, and the icons shown in Update mirror the throws left. When
 * throws reach zero, the end screen shows stars for points and RingthrowManager passes points on
 * through MinigameEnd. The tutorialShowing, gameEnding and isRingThrow flags gate both Update and
 * gesture handling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibelia;
using PriteFen;
using UnityEngine.Rendering;

namespace Mibelia
{
    public class RingThrowMinigame : MonoBehaviour, GestureListener
    {
        UIMinigameCanvas minigameCanvas;
        PoseNetPoseDecoder poseNet;

        public GameObject ring;
        public Rigidbody ringRB;
        public Transform[] throwPoints;
        public Transform[] aimLines;
        public int ringsForEachThrowPoint;
        public GameObject aimline;

        /// <summary>
        /// This field is only read within this class, so aimLines[0] and its sweep are the ones
        /// used.
        /// </summary>
        int currentThrowPoint;
        float currentAimLineRotationAngle;
        bool lineAim = true;
        /// <summary>
        /// The aim sweeps between -30 and 30 degrees of local yaw at 13 degrees per second, so one
        /// side-to-side pass takes about 4.6 seconds.
        /// </summary>
        float maxAimLineRotationAngle = 30f;
        float aimLineRotationDirection = 1f;
        float aimLineSpeed = 13f;
        Vector3 startPos;

        /// <summary>
        /// Starts true so the icons stay hidden and gestures are ignored until StartGameDelayed
        /// finishes.
        /// </summary>
        bool tutorialShowing = true;
        /// <summary>
        /// Throws remaining. RingReset takes one away each time a thrown ring comes back.
        /// </summary>
        public int throws = 5;
        public int points;
        float startTime;
        bool gameStarted = false;
        bool gameEnding = false;
        public Renderer Renderer;

        public GameObject icon1;
        public GameObject icon2;
        public GameObject icon3;
        public GameObject icon4;
        public GameObject icon5;

        public GameObject icons;

        private void Start()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
                GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
            }

            // A width-to-height ratio of 1 or less means portrait or square. For example,
            // 1080x1920 gives 0.5625, which moves the icon row to local y 1115.
            if ((float)Screen.width/(float)Screen.height <= 1f)
            {
                icons.transform.localPosition = new Vector3(0f, 1115f, 0f);

            }

            // The resting position is read from the scene so RingReset can return the ring to it.
            // The ring stays invisible until it is thrown.
            startPos = ring.transform.position;
            Renderer.enabled = false;        
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new LowThrowLeftGesture());
                GestureManager.instance.RemoveGesture(new LowThrowRightGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// Guards the call to OnGameEnd from Update so it happens once when throws run out.
        /// </summary>
        bool gameEnding1 = false;
        void Update()
        {
            if (gameEnding)
            {
                return;
            }

            //Disabling icons if the tutorial is showing
            if (tutorialShowing)
            {
                icon1.SetActive(false);
                icon2.SetActive(false);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
                return;
            }

            //Enabling icons according to how many throws there are left
            if (throws == 5)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(true);
                icon4.SetActive(true);
                icon5.SetActive(true);
            }

            else if(throws == 4)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(true);
                icon4.SetActive(true);
                icon5.SetActive(false);
            }

            else if (throws == 3)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(true);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }

            else if (throws == 2)
            {
                icon1.SetActive(true);
                icon2.SetActive(true);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }

            else if (throws == 1)
            {
                icon1.SetActive(true);
                icon2.SetActive(false);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }

            else
            {
                icon1.SetActive(false);
                icon2.SetActive(false);
                icon3.SetActive(false);
                icon4.SetActive(false);
                icon5.SetActive(false);
            }

            //Rotates the aim, from left to right. Direction switches when the angle is the max angle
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
            // Keeps the line's current x tilt, replaces its yaw with the sweep angle and sets roll
            // to zero.
            aimLines[currentThrowPoint].localRotation = Quaternion.Euler(aimLines[currentThrowPoint].localRotation.eulerAngles.x, currentAimLineRotationAngle, 0);

            // throws drops only at the end of RingReset, so the game ends 3 seconds after the last
            // throw, once the ring is back in place.
            if(throws <= 0){

                if (!gameEnding1)
                {
                    gameEnding1 = true;
                    OnGameEnd();

                }
            }
        }

        //Checks if the gesture is one of the two gestures
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (gameEnding)
            {
                return;
            }
            // isRingThrow blocks a new throw while a ring is in flight, so gestures made during
            // the 3-second reset are dropped.
            if (tutorialShowing || isRingThrow)
            {
                return;
            }

            // Both throw gestures launch the ring the same way. They differ only in the event
            // logged when a GameEventManager exists.
            switch (gesture.Name)
            {
                case "lowthrowright":
                    
                    MoveRing();
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(MibevikEvent.ExerciseLowThrowRight);
                    }
                    break;
                case "lowthrowleft":
                    MoveRing();
                    if (GameEventManager.instance != null)
                    {
                        GameEventManager.instance.AddEvent(MibevikEvent.ExerciseLowThrowLeft);
                    }
                    break;

                default: break;
            }
        }

        //Turns to renderer to active and adds force to the ring
        private void MoveRing()
        {
            Renderer.enabled = true;
            // Turning kinematic off hands the ring to physics. The impulse of 6 along the aim
            // line's forward direction sets its flight.
            ringRB.isKinematic = false;
            isRingThrow = true;
            ringRB.AddForce(aimLines[currentThrowPoint].forward * 6, ForceMode.Impulse);
            StartCoroutine(RingReset());
        }

        //Resetting the ring, and setting isRingThrow to false
        IEnumerator RingReset()
        {
            // Uses real time, so the 3 seconds hold even if Time.timeScale changes.
            aimline.SetActive(false);
            yield return new WaitForSecondsRealtime(3f);
            // Making the body kinematic again stops simulation before the ring is moved back.
            // RingthrowRing clears its hit flag while the body is kinematic, which lets the next
            // throw score.
            ringRB.isKinematic = true;
            aimline.SetActive(true);
            ring.transform.position = startPos;
            ring.transform.rotation = Quaternion.Euler(-103, 0, 0);
            isRingThrow = false;
            Renderer.enabled = false;
            // The decrement comes last, so Update's icon count and end check change only after the
            // ring has been reset.
            throws--;
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }

        bool isRingThrow = false;

        //Opening the tutorial and starting the tutorial checker
        public void ShowTutorial()
        {
            // The canvas is fetched lazily here and in StartGame, because RingthrowManager may
            // call either one first.
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        //Showing the tutorial and waiting for the player to press the play button, the the game starts
        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // Repeats every 8 real seconds, replaying the voice line on each pass, until
            // StartGame's StopAllCoroutines ends it.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Sauna");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_RING_THROW"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_RING_THROW_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("Ringthrow_Tutorial_Alt");

                yield return new WaitForSecondsRealtime(4f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            // Polls once per frame until the player closes the tutorial, then hands off to
            // StartGame.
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

        //Starting the game and setting the exercise text
        public void StartGame()
        {
            // Stopping first ends both tutorial coroutines before play begins.
            StopAllCoroutines();
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            minigameCanvas.HideHearts();
            StartCoroutine(StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideTimer();
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Sauna");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_RING_THROW_SWING"));
            // Play starts after 3 scaled seconds, when tutorialShowing turns false and Update
            // begins sweeping the aim.
            yield return new WaitForSeconds(3);
            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        //Starting the gameend and setting stars depending of points
        public void OnGameEnd()
        {
            // From now on, gameEnding makes Update and OnGestureCompleted return early.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // After the 3-second end screen, points are handed to RingthrowManager, which passes
            // them to its stored callback.
            FindObjectOfType<RingthrowManager>()?.MinigameEnd(points);
        }
    }
}
