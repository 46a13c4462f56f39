/*
 * Runs a timed fruit-catching minigame in which leaning moves a player object sideways. Start
 * registers for gesture input, and Update then turns lean progress into player movement each
 * frame. ShowTutorial loops instructions until the player closes them, and StartGame, after a
 * two-second intro, starts the countdown and a chain of fruit spawns every three real-time
 * seconds. MoveFruit instances add to the shared points field when caught. When the timer runs
 * out, OnGameEnd stops every coroutine, shows the end screen, and reports points to
 * CatchingGameManager.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Also acts as a GestureListener so GestureManager can notify it, though lean input is read by
    /// polling in Update.
    /// </summary>
    public class CatchingGame : MonoBehaviour, GestureListener
    {
        PoseNetPoseDecoder poseNet;
        public int points;
        /// <summary>
        /// Round length in seconds, measured against Time.time from the moment StartGameDelayed
        /// finishes.
        /// </summary>
        private float gameTime = 30;
        private float startTime;
        /// <summary>
        /// Set by StartGameDelayed; until then Update moves the player but does not run Timer.
        /// </summary>
        private bool gameStarted;
        /// <summary>
        /// Once true, Update returns early, freezing the player and the timer for the rest of the
        /// round.
        /// </summary>
        private bool gameEnding;
        /// <summary>
        /// Interpolation factor per second used by the Lerp in Update.
        /// </summary>
        private float leanSpeed = 6f;
        /// <summary>
        /// FruitSpawn picks from indices 0 to 2 only, so the first three entries must exist.
        /// </summary>
        public GameObject[] fruits;
        private UIMinigameCanvas minigameCanvas;
        public Transform player;
        private bool tutorialShowing;

        #region MonoBehaviour Functions

        /// <summary>
        /// Registering the LeanRight gesture is what lets Update query "leanright" progress every
        /// frame.
        /// </summary>
        void Start() {
            if(GestureManager.instance) {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LeanRightGesture());
            }
        }
        void OnDestroy() {
            if(GestureManager.instance) {
                GestureManager.instance.RemoveListener(this);
            }
        }
        void Update() {
            if(gameEnding) return;
            // Progress is used directly as a horizontal offset added to the player's current x.
            float diff = GestureManager.instance.GetGestureProgress("leanright");
            float maxDiff = 9f - 0.5f;
            // With leanSpeed 6 at 60 fps, t is 0.1, so the player covers a tenth of the offset
            // each frame; Lerp caps t at 1 on very slow frames.
            float newPos = Mathf.Lerp(player.transform.localPosition.x, player.transform.localPosition.x + diff, leanSpeed * Time.deltaTime);
            // Keeps the player within ±8.5 local units.
            newPos = Mathf.Clamp(newPos, -maxDiff, maxDiff);
            player.transform.localPosition = new Vector3(newPos, player.transform.localPosition.y, player.transform.localPosition.z);

            if (Input.GetKeyDown(KeyCode.W))
            {
                FruitSpawn();
            }

            if (gameStarted)
            {
                Timer();
            }

        }
        #endregion
        void FruitSpawn()
        {
            // Spawn x is a random world position in [-50.24, -31.68]; y and z are fixed.
            float FruitPosition = UnityEngine.Random.Range(-50.24f, -31.68f);
            int index = UnityEngine.Random.Range(0, 3);
            
            GameObject fruit = Instantiate(fruits[index], new Vector3(FruitPosition, 7.01f, -20.9f), Quaternion.identity);
            // Gives the fruit a back-reference so a catch can add to points.
            fruit.GetComponent<MoveFruit>().CatchingGame = this;
            
            // Each spawn schedules the next one, so fruits keep appearing until StopAllCoroutines
            // runs in OnGameEnd or StopGame.
            StartCoroutine(FruitSpawnDelay());
        }
        IEnumerator FruitSpawnDelay()
        {
          
            // Real-time wait, so the spawn interval ignores Time.timeScale.
            yield return new WaitForSecondsRealtime(3);
          
            FruitSpawn();
        }

        public void OnGestureCompleted(GenericGesture gesture) {
        }

        public void OnGestureEnded(GenericGesture gesture) {
        }

        #region Game Functions

        void Timer()
        {
            // Example: after 12.34 s of play the text reads "17.7"; at 30 s or more it shows "0.0"
            // and ends the game once.
            if (Time.time - startTime >= gameTime)
            {
                minigameCanvas.SetTimerText("0.0");
                // Keeps OnGameEnd from running more than once.
                if (!gameEnd)
                {
                    OnGameEnd();
                    gameEnd = true;
                }
            }
            else {
                minigameCanvas.SetTimerText((gameTime - (Time.time -startTime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }
        #endregion

        #region Minigame Management Functions

        /// <summary>
        /// Fetches the canvas lazily, because ShowTutorial can be the first entry point. It then
        /// runs the looping tutorial and a watcher that starts the game when the player closes it.
        /// </summary>
        public void ShowTutorial() {
            if(minigameCanvas == null && UIController.instance != null) {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator Tutorial() {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // Repeats every 8 real seconds with no exit; only StopAllCoroutines in StartGame ends
            // it.
            while(true) {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Surf");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_CATCHING"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_CATCHING_TUTORIAL"));

                AudioController.instance.PlayLocalizedVoice("Catching_Tutorial");

                yield return new WaitForSecondsRealtime(4);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }
        IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before polling PlayerClosedTutorial for the first time.
            yield return null;
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    // StartGame calls StopAllCoroutines, which ends both this watcher and the
                    // Tutorial loop.
                    StartGame();
                    yield break;

                }
                yield return null;
            }
        }

        /// <summary>
        /// Also fetches the canvas lazily, because the manager may call this directly without a
        /// tutorial. Stopping coroutines first clears any tutorial still running.
        /// </summary>
        public void StartGame() {
            if(minigameCanvas == null && UIController.instance != null) {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            StopAllCoroutines();
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            StartCoroutine(StartGameDelayed());
        }
        IEnumerator StartGameDelayed() {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetTimerText(gameTime.ToString("F1", CultureInfo.InvariantCulture));

            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Surf");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_CATCHING_CATCH"));
            // Scaled wait, unlike the tutorial's real-time waits. The countdown begins only after
            // it ends.
            yield return new WaitForSeconds(2f);

            // startTime is set before gameStarted so that the first Timer call sees the correct
            // elapsed time.
            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
            FruitSpawn();
        }
        /// <summary>
        /// Called on unload to stop the tutorial, spawn chain or ending sequence.
        /// </summary>
        public void StopGame() {
            StopAllCoroutines();
        }

        #endregion

        public void OnGameEnd()
        {
            // Setting this before stopping coroutines freezes Update at once. StopAllCoroutines
            // also halts the fruit spawn chain.
            gameEnding = true;
            StopAllCoroutines();
            StartCoroutine(GameEnding());
            
        }

        private bool gameEnd = false;
        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);


            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // Reports the final score to the manager after the 3-second end screen, provided one
            // exists in the scene.
            FindObjectOfType<CatchingGameManager>()?.MinigameEnd(points);
        }

    }
}
