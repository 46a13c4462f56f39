/*
 * Runs a timed arm-raise minigame in which a ball appears at a random spawn point every three
 * seconds and the player removes it by raising the hand on the matching side, scoring a point and
 * leaving a star effect. Start launches pose tracking, registers this component for right- and
 * left-hand raise gestures, and opens the tutorial. Closing the tutorial leads through a
 * one-second delayed start into the countdown and a self-restarting Spawn coroutine. When the
 * countdown reaches zero, OnGameEnd stops every coroutine, shows the score on the end screen and
 * hands the points to a TemplateManager. Spawn sets isBallRight and isBallLeft, which decide which
 * gesture counts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibelia;
using TMPro;
using System.Globalization;

namespace Mibelia
{
    public class AppleGame : MonoBehaviour, GestureListener
    {
        public Transform[] ballPosition;
        public GameObject[] ballsPrefabs;
        public GameObject Ball;
        /// <summary>
        /// These flags give the side of the current ball, and Spawn sets them only for index 0
        /// (right) and index 1 (left), so any further spawn points keep the previous side.
        /// </summary>
        bool isBallRight;
        bool isBallLeft;
        /// <summary>
        /// Only the T key path in Update sets this flag, and Spawn clears it after placing the next
        /// ball.
        /// </summary>
        bool isBalldestroyed;

        [SerializeField] private GameObject stars;
        private bool tutorialShowing = false;
        private UIMinigameCanvas minigameCanvas;
        private PoseNetPoseDecoder poseNet;

        private int points;
        private float startTime;
        private bool gameStarted = false;
        private bool gameEnding = false;
        [SerializeField] private float gameTime;

        void Start()
        {
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            poseNet.LaunchPoseNet(-1);
        
            GenericPoseManager.instance?.Recalibrate();
            
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);

                GestureManager.instance.RegisterGesture(new RaiseRightHandGesture());
                GestureManager.instance.RegisterGesture(new RaiseLeftHandGesture());
            }

            ShowTutorial();
        }

        void Update()
        {
            // While the tutorial or the one-second start delay runs, neither the timer nor the T
            // key does anything.
            if (tutorialShowing)
                return;
            
            if(gameStarted)
            {
                Timer();
            }

            // Holding T removes the current ball only once per spawn cycle, because the flag stays
            // set until Spawn clears it.
            if (Input.GetKey(KeyCode.T))
            {
                if (!isBalldestroyed)
                {
                    DestroyBall();
                    isBalldestroyed = true;
                }

            }
        }

        /// <summary>
        /// Remaining time is gameTime minus elapsed time: with gameTime 60, startTime 10 and
        /// Time.time 25.3 the label shows "44.7", always with a dot because of the invariant
        /// culture.
        /// </summary>
        void Timer()
        {
            if (Time.time - startTime >= gameTime)
            {
                // The label is pinned to 0.0 so a negative time never shows, and OnGameEnd clears
                // gameStarted, so this branch runs once.
                minigameCanvas.SetTimerText("0.0");
                OnGameEnd();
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

            // The two coroutines run side by side: one cycles the instruction screens while the
            // other polls for the player closing the tutorial.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            // Alternates two four-second screens in unscaled time and never exits on its own;
            // StartGame ends it with StopAllCoroutines.
            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle("Omenan poiminta");
                minigameCanvas.SetTutorialExplanation("Poimi omenoita nostamalla kättä");
                yield return new WaitForSecondsRealtime(4);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before it first polls the canvas close state.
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
            // Ends the endless tutorial loop and the close checker before the delayed start
            // begins.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
        }

        IEnumerator StartGameDelayed()
        {
            minigameCanvas.OpenGameScreen();
            minigameCanvas.HideHearts();
            minigameCanvas.ShowTimer();
            minigameCanvas.SetTimerText(gameTime.ToString("F1", CultureInfo.InvariantCulture));
            minigameCanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            minigameCanvas.SetCornerExerciseText("nosta kättä");
            yield return new WaitForSeconds(1f);
            // startTime is taken after the one-second delay so the full gameTime counts from here,
            // and tutorialShowing is cleared only now, so gestures are ignored during the delay.
            startTime = Time.time;
            gameStarted = true;
            tutorialShowing = false;
            StartCoroutine(Spawn());
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        void OnGameEnd()
        {
            gameStarted = false;
            // Stopping coroutines also ends the Spawn chain, so no new ball appears behind the end
            // screen.
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            minigameCanvas.OpenEndScreen("");
            minigameCanvas.SetEndStars(points);
            yield return new WaitForSeconds(3);

            minigameCanvas.DisableCanvas();
            // The score is reported only if a TemplateManager exists in the scene.
            FindObjectOfType<TemplateManager>()?.MinigameEnd(points);
        }

        void SpawnBall()
        {
            StartCoroutine(Spawn());
        }

        IEnumerator Spawn()
        {
            // With int arguments Random.Range excludes the upper bound, so with two spawn points
            // randPos is 0 or 1.
            int randPos = Random.Range(0, ballPosition.Length);
            int randOfBalls = Random.Range(0, ballsPrefabs.Length);


            // The ball is parented to its spawn point and then placed at that point's world
            // position.
            Ball = Instantiate(ballsPrefabs[randOfBalls], ballPosition[randPos]);
            Ball.transform.position = ballPosition[randPos].position;

            if (randPos == 0)
            {
                isBallRight = true;
                isBallLeft = false;
            }

            else if (randPos == 1)
            {
                isBallRight = false;
                isBallLeft = true;
            }
            if (isBallRight)
            {
                print("ball is right");
            }
            yield return new WaitForSeconds(3);

            // A ball still present at timeout is removed without adding a point.
            if (!isBalldestroyed && Ball != null)
            {
                Destroy(Ball);
            }

            // SpawnBall starts the next Spawn immediately, which places the new ball before its
            // first wait; only after that is isBalldestroyed cleared, and the chain repeats every
            // three seconds until StopAllCoroutines.
            SpawnBall();
            isBalldestroyed = false;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (tutorialShowing)
                return;
            
            // A gesture scores only when its side matches the current ball; a gesture on the other
            // side does nothing.
            switch (gesture.Name)
            {
                case "raiseRightHand":

                    if (!isBalldestroyed && isBallRight)
                    {
                        DestroyBall();
                    }
                    break;

                case "raiseLeftHand":
                    if (!isBalldestroyed && isBallLeft)
                    {
                        DestroyBall();
                    }
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }

        private void DestroyBall()
        {
            // A ball that is already gone is skipped without a point. Destroy takes effect at the
            // end of the frame, so Ball's transform can still be read for the star effect.
            if (Ball == null) return;
            Destroy(Ball);
            points++;
            Instantiate(stars, Ball.transform.position, Ball.transform.rotation);
        }
    }
}
