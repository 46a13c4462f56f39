/*
 * Runs a timed jumping minigame with three lives, in which obstacles slide toward the player and
 * the player jumps over them with a jump gesture or the W key. Start registers the jump gesture
 * and chooses a camera by screen shape. ShowTutorial or StartGame leads to StartGameDelayed, which
 * starts the clock and a self-repeating obstacle spawn chain. Each obstacle's MoveLeft component
 * calls PlayerHit on contact or adds points once it passes. OnGameEnd runs once when the time runs
 * out or HP reaches zero, shows the end screen and reports the points to the ArcadeManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibelia;
using TMPro;
using System.Globalization;

namespace Mibelia
{
    public class ArcadeMinigame : MonoBehaviour, GestureListener
    {
        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;

        private bool tutorialShowing = false;
        private int HP = 3;
        /// <summary>
        /// This cooldown in seconds is shared by keyboard and gesture jumps: a jump at 10.0 s
        /// blocks the next one until after 11.0 s.
        /// </summary>
        private float jumpRate = 1f;

        /// <summary>
        /// It is public so each MoveLeft obstacle can add to it directly.
        /// </summary>
        public int points;
        private float startTime;
        private bool gameStarted = false;
        private bool gameEnding = false;
        public GameObject obstacle;
        public Rigidbody2D playerRB;
        private float nextJump;
        public float gameTime;
        public GameObject cam1;
        public GameObject cam2;
        /// <summary>
        /// Set once OnGameEnd has been called, so the timer check and the HP check cannot both end
        /// the game.
        /// </summary>
        private bool gameEnd;

        void Start()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);

                GestureManager.instance.RegisterGesture(new JumpGesture());
            }

            // The casts avoid integer division: 1920/1080 as ints is 1 and would fail the test,
            // but as floats it is about 1.78 and picks cam1. A portrait or square screen picks
            // cam2.
            if((float)Screen.width/ (float)Screen.height  > 1f)
            {
                cam1.SetActive(true);
                cam2.SetActive(false);
            }
            else
            {
                cam2.SetActive(true);
                cam1.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        void Update()
        {
            // The timer runs before the gameEnding check, so it keeps updating after the end
            // starts, while gameEnd keeps it from ending the game twice.
            if(gameStarted)
            {
                Timer();
            }

            if (gameEnding)
            {
                return;
            }

            if (tutorialShowing)
                return;
            // The keyboard jump uses a 4.5 impulse, against 5 for the gesture Jump, but both share
            // the same cooldown.
            if(Input.GetKeyDown(KeyCode.W) && Time.time > nextJump)
            {
                playerRB.AddForce(new Vector2(0f, 4.5f), ForceMode2D.Impulse);
                nextJump = Time.time + jumpRate;
            }
            if(HP <= 0 && !gameEnd)
            {
                OnGameEnd();
                gameEnd = true;
            }
        }

        private void SpawnObstacle()
        {
            // Every obstacle appears at the same fixed world position and gets its back-reference
            // before its first Update runs; SpawnDelay then schedules the next one.
            GameObject obstacle1 = Instantiate(obstacle, new Vector3(-1233f, 0.88f, -1271f), Quaternion.Euler(0f, 0f, 0f));
            obstacle1.GetComponent<MoveLeft>().ArcadeMinigame = this;
            StartCoroutine(SpawnDelay());
        }

        IEnumerator SpawnDelay() {
            // Int Random.Range excludes the upper bound, so the gap is 2, 3 or 4 seconds of
            // unscaled time, and the chain repeats until StopAllCoroutines.
            int rand = Random.Range(2, 5);

            yield return new WaitForSecondsRealtime(rand);

            SpawnObstacle();
        }

        public void PlayerHit()
        {
            // This removes one heart on the canvas, and Update ends the game once HP is zero or
            // less.
            minigameCanvas.LoseHeart();
            HP--;
        }

        private void Jump()
        {
            playerRB.AddForce(new Vector2(0f, 5f), ForceMode2D.Impulse);
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (Time.time > nextJump && gesture.Name == "jump")
            {
                Jump();
                nextJump = Time.time + jumpRate;

                if (GameEventManager.instance != null)
                {
                    // Each accepted gesture jump is also logged as an exercise event when a
                    // GameEventManager exists.
                    GameEventManager.instance.AddEvent(PriteFen.MibevikEvent.ExerciseJump, "");
                }
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        void Timer()
        {
            if (Time.time - startTime >= gameTime)
            {
                // The label is pinned to 0.0, and since gameStarted stays true, this branch
                // repeats every frame after time is up.
                minigameCanvas.SetTimerText("0.0");
                if(!gameEnd)
                {
                    OnGameEnd();
                    gameEnd = true;
                }
                return;
            }
            minigameCanvas.SetTimerText((gameTime - (Time.time - startTime)).ToString("F1", CultureInfo.InvariantCulture));
        }

        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("Jump");
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_ARCADE_JUMP"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_ARCADE_JUMP_TUTORIAL"));
                AudioController.instance.PlayLocalizedVoice("ArcadeJump_Tutorial");
                yield return new WaitForSecondsRealtime(4);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        IEnumerator TutorialCloseChecker()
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

        public void StartGame()
        {
            // The canvas is fetched here too, because when the loader skips the tutorial,
            // ShowTutorial never ran.
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            StopAllCoroutines();
            minigameCanvas.HideTimer();
            StartCoroutine(StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetTimerText(gameTime.ToString("F1", CultureInfo.InvariantCulture));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("Jump");
            minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_ARCADE_JUMP_TUTORIAL"));
            yield return new WaitForSeconds(1f);
            // startTime is taken after the one-second delay so the full gameTime counts from here,
            // and the first obstacle spawns right away.
            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
            SpawnObstacle();
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        public void OnGameEnd()
        {
            // gameEnding stops keyboard jumps and the HP check in Update, and StopAllCoroutines
            // also ends the obstacle chain.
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
            // The score is reported only if an ArcadeManager exists, which then forwards it to the
            // StartMinigame callback.
            FindObjectOfType<ArcadeManager>()?.MinigameEnd(points);
        }
}
}
