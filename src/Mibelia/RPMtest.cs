/*
 * Runs a tutorial-then-timed-game flow for a minigame. Start finds the PoseNet decoder, shows the
 * tutorial, launches PoseNet and asks the pose manager to recalibrate. When the player closes the
 * tutorial, the close checker calls StartGame, which starts the clock and builds the game screen.
 * GameEnding shows stars for scoretextint and, after three seconds, passes the score to a
 * GenericMinigameManager on the same GameObject. The gesture callbacks have empty bodies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using TMPro;
using System.Runtime.ConstrainedExecution;

namespace Mibelia
{
    public class RPMtest : MonoBehaviour, GestureListener
    {
        private bool tutorialshowing = false;
        private bool callgameend;
        private float starttime;
        public int scoretextint = 0;
        private UIMinigameCanvas minigamecanvas;

        [SerializeField] private float gametime;

        private bool gamestarted = false;

        private bool gameended;

        private PoseNetPoseDecoder posenet;

        public TextMeshProUGUI notification;

        private void Start()
        {
            // The decoder is only searched for when none is set, and LaunchPoseNet below relies on
            // it.
            if (!posenet)
            {
                posenet = FindObjectOfType<PoseNetPoseDecoder>();
            }
            // ShowTutorial fetches the canvas itself, so calling it before the canvas lookup
            // further down works.
            ShowTutorial();
            posenet.LaunchPoseNet(-1);

            // The ?. skips recalibration when no GenericPoseManager instance exists.
            GenericPoseManager.instance?.Recalibrate();

            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            callgameend = true;
            gameended = false;
        }

        private void Update()
        {
        }

        public void ShowTutorial()
        {
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator Tutorial()
        {
            tutorialshowing = true;
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle("Ninja game");
                minigamecanvas.SetTutorialExplanation("Ninja game");
                yield return new WaitForSecondsRealtime(4);

                minigamecanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            while (tutorialshowing)
            {
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Unlike StartGameDelayed in the minigolf game, this sets gamestarted and starttime
        /// immediately, so the clock starts when StartGame is called rather than after the
        /// one-second delay.
        /// </summary>
        public void StartGame()
        {
            // Stops the endless Tutorial loop and the close checker.
            StopAllCoroutines();
            StartCoroutine(StartGameDelayed());
            gamestarted = true;
            starttime = Time.time;
        }

        IEnumerator StartGameDelayed()
        {
            minigamecanvas.OpenGameScreen();
            minigamecanvas.HideHearts();
            minigamecanvas.ShowTimer();
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));
            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            minigamecanvas.SetCornerExerciseText("Destroy cubes with swords");

            yield return new WaitForSeconds(1f);
            tutorialshowing = false;
            yield return new WaitForSeconds(2f);
        }

        IEnumerator GameEnding()
        {
            gameended = true;
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3);
            // Looks only on this GameObject, not the whole scene; the call is skipped if the
            // component is absent.
            GetComponent<GenericMinigameManager>()?.MinigameEnd(scoretextint);
        }

        public void StopGame()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Stops other coroutines first, so only the end screen sequence runs.
        /// </summary>
        public void OnGameEnd()
        {
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        private void OnDestroy()
        {
            // Unity's bool check also skips this when the manager has already been destroyed.
            if (GestureManager.instance) {
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// Shows the remaining seconds, e.g. gametime 30 with 10.25 s elapsed shows "19.8". The
        /// first call after time is up triggers OnGameEnd once via callgameend.
        /// </summary>
        void Timer()
        {
            if ((Time.time - starttime) >= gametime)
            {
                minigamecanvas.SetTimerText("0.0");
                if (callgameend)
                {
                    OnGameEnd();
                    callgameend = false;
                    return;
                }
            }
            else
            {
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
