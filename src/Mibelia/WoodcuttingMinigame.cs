/*
 * Runs a timed wood-chopping minigame driven by body gestures. A tutorial loop plays until the
 * minigame canvas reports that the player closed it, and the countdown starts one second later.
 * High-throw gestures from either arm trigger a chop animation, and the public PlayChopSound,
 * SplitLog and FinishChop methods complete a chop when invoked from outside this class. When time
 * runs out, the end screen shows stars from the points, and after three seconds the score goes to
 * the WoodcuttingManager found in the scene.
 */
using System.Globalization;
using System.Collections;
using UnityEngine;
using TMPro;
using ReadyPlayerMe.Core;


namespace Mibelia {
    public class WoodcuttingMinigame : MonoBehaviour, GestureListener {

        [SerializeField] private float gameTime;
        [SerializeField] private Transform logPosition;
        [SerializeField] private Transform logFinalPosition;
        [SerializeField] private GameObject logPrefab;
        [SerializeField] private float splitForce;
        [SerializeField] private float vanishTime;
        [SerializeField] private Animator animator;
        [SerializeField] private AudioSource audioSource;

        [SerializeField] TMP_Text notification;
        [SerializeField] private bool hardMode;

        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;
        private bool tutorialShowing;
        private int points;
        private GameObject currentLog;
        private bool isChopping;
        /// <summary>
        /// Each arm flag stays true for 0.3 seconds after its gesture. In hard mode a chop
        /// therefore needs the other arm's gesture to land within that window.
        /// </summary>
        private bool leftGesture;
        private bool rightGesture;

        private float startTime;
        private bool gameStarted;
        private bool gameEnding;

        private void Start() {
            if (GestureManager.instance) {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new HighThrowRightGesture());
                GestureManager.instance.RegisterGesture(new HighThrowLeftGesture());
            }

            // Start resets hardMode to false, so the inspector value has no effect at runtime. The
            // first log is spawned under logPosition and slid into place.
            hardMode = false;
            currentLog = Instantiate(logPrefab, logPosition);
            StartCoroutine(MoveLog());
        }

        private void OnDestroy() {
            if (GestureManager.instance) {
                GestureManager.instance.RemoveGesture(new HighThrowRightGesture());
                GestureManager.instance.RemoveGesture(new HighThrowLeftGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }

        private void Update() {
            // Nothing ticks during the tutorial or the ending, so the timer only runs between
            // StartGameDelayed and OnGameEnd.
            if (tutorialShowing) { return; }
            if (gameEnding) { return; }

            if (gameStarted) {
                Timer();
            }
        }

        private void Timer() {
            // With gameTime 30 and 12.34 seconds elapsed, the timer shows "17.7". Once elapsed
            // reaches 30, it shows "0.0" and the game ends. InvariantCulture keeps the decimal
            // point independent of the device locale.
            if (Time.time - startTime >= gameTime) {
                minigameCanvas.SetTimerText(0.ToString("F1", CultureInfo.InvariantCulture));
                OnGameEnd();
                return;
            }

            minigameCanvas.SetTimerText((gameTime - (Time.time - startTime)).ToString("F1", CultureInfo.InvariantCulture));
        }

        public void OnGestureCompleted(GenericGesture gesture) {
            if (tutorialShowing) { return; }
            if (gameEnding) { return; }

            switch (gesture.Name) {
                case "highthrowright":
                    rightGesture = true;
                    // Invoke looks the method up by name, so this string must match
                    // SetOfRightGesture exactly.
                    Invoke("SetOfRightGesture", 0.3f);
                    if (GameEventManager.instance != null) {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseHighThrowRight, "");
                    }
                    // Chop runs in both modes. In normal mode either arm alone is enough.
                    Chop();
                    break;
                case "highthrowleft":
                    leftGesture = true;
                    Invoke("SetOfLeftGesture", 0.3f);
                    if (GameEventManager.instance != null) {
                        GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseHighThrowLeft, "");
                    }
                    Chop();
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture) {
        }

        private void SetOfLeftGesture() {
            leftGesture = false;
        }

        private void SetOfRightGesture() {
            rightGesture = false;
        }

        private void Chop() {
            // isChopping blocks any further chop until FinishChop clears it, so gestures made
            // during the animation are dropped.
            if (isChopping) { return; }
            if (hardMode) {
                if (!(leftGesture && rightGesture)) {
                    return;
                }
            }
            animator.SetTrigger("Chop");
            isChopping = true;
        }

        public void PlayChopSound() {
            audioSource.Play();
        }

        public void FinishChop() {
            isChopping = false;
            // The old log is destroyed only after vanishTime, so its split halves stay visible
            // while the next log slides in.
            Destroy(currentLog, vanishTime);
            currentLog = Instantiate(logPrefab, logPosition);
            StartCoroutine(MoveLog());
            // Each completed chop is worth two points, and this total is what SetEndStars and
            // MinigameEnd receive.
            points += 2;
        }

        public void SplitLog(){
            // This requires the current log to have at least two children, each with a Rigidbody.
            // Both halves are switched from kinematic to physics-driven and given opposite
            // sideways impulses, each tilted back along negative z. For example, the left
            // direction is (-1, 0, -0.5) normalized, about (-0.894, 0, -0.447).
            Rigidbody halfA = currentLog.transform.GetChild(0).gameObject.GetComponent<Rigidbody>();
            Rigidbody halfB = currentLog.transform.GetChild(1).gameObject.GetComponent<Rigidbody>();
            Vector3 directionA = (- Vector3.right - Vector3.forward*.5f).normalized;
            Vector3 directionB = (Vector3.right - Vector3.forward*.5f).normalized;

            halfA.isKinematic = false;
            halfB.isKinematic = false;

            halfA.AddForce (directionA * splitForce, ForceMode.Impulse);
            halfB.AddForce (directionB * splitForce, ForceMode.Impulse);
        }

        public void ShowTutorial() {
            // The canvas is fetched lazily here and again in StartGame, whichever runs first.
            if (minigameCanvas == null && UIController.instance != null) {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator MoveLog() {
            float spawnTime = Time.time;
            // The log is interpolated from the spawn transform to the final transform over 0.2
            // seconds. After the loop only the position is snapped, so the rotation keeps its last
            // interpolated value.
            while (Time.time < spawnTime + .2f) {
                currentLog.transform.position = Vector3.Lerp(logPosition.position, logFinalPosition.position, (Time.time - spawnTime) / (.2f));
                currentLog.transform.rotation = Quaternion.Lerp(logPosition.rotation, logFinalPosition.rotation, (Time.time - spawnTime) / (.2f));
                yield return new WaitForEndOfFrame();
            }
            currentLog.transform.position = logFinalPosition.position;
        }

        private IEnumerator TutorialCloseChecker() {
            yield return null;
            while (tutorialShowing) {
                if (minigameCanvas.PlayerClosedTutorial()) {
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        private IEnumerator Tutorial() {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // The tutorial repeats indefinitely: 10 seconds of instruction and voice, then 4
            // seconds of the raise-hand prompt. It uses realtime waits, so time scale does not
            // affect it. Only StopAllCoroutines ends it.
            while (true) {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("DartThrow");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_CHOPWOOD"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_CHOPWOOD_ARMS"));
                AudioController.instance.PlayLocalizedVoice("Woodchop_ChopBothArms");
                yield return new WaitForSecondsRealtime(10f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
        }

        public void StartGame() {
            if (minigameCanvas == null && UIController.instance != null) {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            // StopAllCoroutines stops the tutorial loop and the close checker that called this
            // method. It also stops any log slide still in progress.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        private IEnumerator StartGameDelayed() {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetTimerText(gameTime.ToString("F1", CultureInfo.InvariantCulture));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("DartThrow");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_CHOPWOOD_CHOP"));

            // This is a scaled one-second wait. tutorialShowing stays true during it, so gestures
            // are still ignored.
            yield return new WaitForSeconds(1f);

            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
        }

        public void StopGame() {
            StopAllCoroutines();
        }

        private void OnGameEnd() {
            // Setting gameEnding blocks Update and further gestures before the end screen opens.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());

            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
        }

        private IEnumerator GameEnding() {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);

            yield return new WaitForSeconds(3f);

            minigameCanvas.DisableCanvas();

            // If the scene has no WoodcuttingManager, the score is simply not reported.
            FindObjectOfType<WoodcuttingManager>()?.MinigameEnd(points);
        }

        /// <summary>
        /// The label shows the text for the given realtime duration and is then cleared.
        /// </summary>
        private IEnumerator ShowNotification(string notification, float duration) {
            this.notification.text = notification;
            yield return new WaitForSecondsRealtime(duration);
            this.notification.text = "";
        }
    }
}
