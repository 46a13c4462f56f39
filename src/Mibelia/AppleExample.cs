/*
 * Runs a pose-driven apple-picking minigame. ShowTutorial loops prompts on the minigame canvas
 * until the player closes them, and StartGame then stops those loops and opens the game screen.
 * Each completed gesture named "omena" takes the next apple through AppleTakeAnimation, which adds
 * points, lowers the apple, sends a rabbit to it and destroys it. The takingApple flag lets only
 * one animation run at a time. After the last apple, GameEnding shows the end screen and hands the
 * points to TemplateManager.
 */
using System.Collections;
using UnityEngine;

namespace Mibelia
{
    public class AppleExample : MonoBehaviour
    {
        /// <summary>
        /// Apples are taken in array order. With six entries and appleAmount 6, the first take uses
        /// index 0 and the sixth uses index 5.
        /// </summary>
        public GameObject[] apples;
        GameObject currentApple;
        public Transform appleLowerPointLeft;
        public Transform appleLowerPointRight;
        public Transform rabbitLeft;
        public Transform rabbitRight;

        /// <summary>
        /// Apples still to take. It drops by one per take and also selects the next array element,
        /// so it must not exceed apples.Length.
        /// </summary>
        int appleAmount = 6;
        float timeLimit = 60;

        /// <summary>
        /// Picks which lower point and rabbit a take uses; true selects the left pair.
        /// </summary>
        bool latestSideLeft = true;

        UIMinigameCanvas minigameCanvas;
        PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Set while the tutorial loop runs; gestures are ignored until StartGame clears it.
        /// </summary>
        bool tutorialShowing;
        /// <summary>
        /// Each apple adds 5, so six apples end at 30, which goes to SetEndStars and MinigameEnd.
        /// </summary>
        int points;

        // Start is called before the first frame update
        void Start()
        {
            // Uses an assigned decoder if there is one, otherwise searches the scene for one.
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            poseNet.LaunchPoseNet(-1);
            // Recalibration is skipped when no pose manager instance exists.
            GenericPoseManager.instance?.Recalibrate();

        }

        void OnDestroy()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (tutorialShowing)
                return;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Gestures during the tutorial or during a running animation are dropped, not queued.
            if (tutorialShowing)
                return;
            if (takingApple)
                return;
            if (gesture.Name == "omena")
                AppleTake();

        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        void AppleTake()
        {
            if (appleAmount <= 0)
                return;
            if (takingApple)
                return;

            // The index counts up as the counter counts down: Length 6 and appleAmount 4 give
            // index 2, the third apple.
            currentApple = apples[apples.Length - appleAmount];

            StartCoroutine(AppleTakeAnimation());
        }

        bool takingApple;
        IEnumerator AppleTakeAnimation()
        {
            // The counter and score change before the one-second wait, so they already include
            // this take during the animation.
            takingApple = true;
            appleAmount--;
            points += 5;
            yield return new WaitForSeconds(1);
            var appleTransform = currentApple.transform;
            var appleStartPosition = appleTransform.position;
            Transform targetTransform;
            if (latestSideLeft)
                targetTransform = appleLowerPointLeft;
            else
                targetTransform = appleLowerPointRight;
            float timer = 0f;
            // Lerp clamps t at 1, so the apple ends exactly on the target after about one second
            // at any frame rate; the target's position is re-read each frame.
            while (timer < 1f)
            {
                timer += Time.deltaTime;
                appleTransform.position = Vector3.Lerp(
                    appleStartPosition,
                    targetTransform.position,
                    timer
                );
                yield return null;
            }
            Transform rabbitTransform;
            if (latestSideLeft)
                rabbitTransform = rabbitLeft;
            else
                rabbitTransform = rabbitRight;
            // The start position is saved so the rabbit can be snapped back after it reaches the
            // apple.
            var rabbitStartPosition = rabbitTransform.position;
            timer = 0;
            while (timer < 1f)
            {
                timer += Time.deltaTime;
                rabbitTransform.position = Vector3.Lerp(
                    rabbitStartPosition,
                    appleTransform.position,
                    timer
                );
                yield return null;
            }

            Destroy(currentApple);
            rabbitTransform.position = rabbitStartPosition;
            // The game ends only after the last apple's animation has finished.
            if (appleAmount <= 0)
                OnGameEnd();

            takingApple = false;
        }


        public void ShowTutorial()
        {
            // The canvas is looked up lazily, on the first tutorial.
            if (minigameCanvas == null)
            {
                if (UIController.instance != null)
                {
                    minigameCanvas = UIController.instance.GetMinigameCanvas();
                }
            }

            // Tutorial shows the prompts while TutorialCloseChecker polls the canvas for the
            // player closing it.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());

        }

        IEnumerator TutorialCloseChecker()
        {
            // Skips the frame the tutorial opened in, then checks once per frame.
            yield return null;
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    // StartGame's StopAllCoroutines also ends the Tutorial loop.
                    StartGame();
                    break;
                }
                yield return null;
            }
        }

        IEnumerator Tutorial()
        {
            tutorialShowing = true;

            minigameCanvas.EnableCanvas();

            minigameCanvas.OpenTutorial();
            // This loop never ends by itself. It alternates 4 s of instructions and 4 s of the
            // raise-hand prompt in real time, so Time.timeScale doesn't affect it.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle("Omenien keräys");
                minigameCanvas.SetTutorialExplanation("Kerää omenia");
                yield return new WaitForSecondsRealtime(4);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        public void StartGame()
        {
            // Stops the tutorial and close-checker coroutines before switching the canvas to the
            // game screen.
            StopAllCoroutines();
            tutorialShowing = false;
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }
        void OnGameEnd()
        {
            // Stops running coroutines before the end sequence starts.
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }
        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            // Waits 3 s of scaled time before hiding the canvas; the points report is skipped if
            // no TemplateManager is found.
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            FindObjectOfType<TemplateManager>()?.MinigameEnd(points);

        }
    }
}
