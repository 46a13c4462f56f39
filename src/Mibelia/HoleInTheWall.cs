/*
 * Runs a timed minigame driven by pose tracking. Start launches the pose decoder, registers this
 * object and two throw gestures with GestureManager, and opens a tutorial that loops until
 * TutorialCloseChecker sees the player close it. StartGame then stops the tutorial coroutines,
 * sets up the game screen, and starts a countdown of gametime seconds that Update advances through
 * Timer. When the countdown reaches zero, OnGameEnd runs once (guarded by callgameend). It shows
 * the end screen with scoretextint as stars and, three seconds later, passes the score to a
 * BaseballManager if the scene has one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Android;
using UnityEngine.Events;
using TMPro.Examples;
using System.Globalization;

namespace Mibelia
{
    public class HoleInTheWall : MonoBehaviour, GestureListener
    {

        public bool gamestarting;
        public bool gamestarted;
        public bool gameended;
        public bool tutorialshowing;

        /// <summary>
        /// Length of the countdown in seconds, set in the inspector; Timer compares elapsed time
        /// against it and it is also the first value shown on the timer.
        /// </summary>
        [SerializeField] int gametime;
        /// <summary>
        /// Reference point for the countdown. It holds the placeholder 35 until StartGameDelayed
        /// replaces it with Time.time, and Timer measures elapsed seconds from it.
        /// </summary>
        public float starttime = 35;

        /// <summary>
        /// Minigame UI
        /// </summary>
        public UIMinigameCanvas minigamecanvas;


        /// <summary>
        /// HandDetection variables
        /// </summary>

        public int scoretextint = 0;
        public bool customerrighthandOK;
        public bool customerlefthandOK;

        /// <summary>
        /// One-shot guard so OnGameEnd is called by Timer only on the first frame the countdown
        /// reaches zero; Start sets it and Timer clears it.
        /// </summary>
        public bool callgameend;

        /// <summary>
        /// Pose vision settings
        /// </summary>
        PoseNetPoseDecoder poseNet;

        private void Start()
        {
            // Falls back to the first PoseNetPoseDecoder in the scene; the calls below assume one
            // exists.
            if (!poseNet)
            {
                poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            }

            poseNet.LaunchPoseNet(-1);
            // Null-conditional, so recalibration is skipped when no GenericPoseManager instance
            // exists.
            GenericPoseManager.instance?.Recalibrate();

            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);

                GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
                GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
            }

            // The tutorial opens before callgameend is armed, but Timer cannot run yet because
            // gamestarted is still false.
            ShowTutorial();
            callgameend = true;

            starttime = 35;


        }

        private void Update()
        {
            // StartGame sets gamestarted at once, while tutorialshowing stays true until
            // StartGameDelayed clears it one second later. This keeps Timer from running against
            // the old starttime.
            if (gamestarted && !tutorialshowing)
            {
                Timer();
            }
        }



        /// <summary>
        /// Tutorial methods
        /// </summary>

        public void ShowTutorial()
        {
            // Fetches the canvas lazily from UIController; Tutorial and the checker use
            // minigamecanvas without a null check.
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Alternates the exercise instruction and the raise-hand prompt every 4 real-time seconds,
        /// so a changed timeScale does not affect it. The loop never exits by itself; only
        /// StopAllCoroutines in StartGame ends it.
        /// </summary>
        IEnumerator Tutorial()
        {
            tutorialshowing = true;
            minigamecanvas.EnableCanvas();

            minigamecanvas.OpenTutorial();

            while (true)
            {

                minigamecanvas.ShowTutorialExerciseInstruction();

                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_GOALKEEPER"));
                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_GOALKEEPER_TUTORIAL"));

                AudioController.instance.PlayLocalizedVoice("Goalkeeper_Tutorial");

                yield return new WaitForSecondsRealtime(4f);

                minigamecanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4f);


            }

        }

        IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before the first poll, so the canvas opened by Tutorial in the same
            // frame is not checked too early.
            yield return null;

            while (tutorialshowing)
            {
                if (minigamecanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    break;
                }

                yield return null;
            }


        }

        public void StartGame()
        {
            // Ends the endless Tutorial loop and this checker's own coroutine. The checker breaks
            // out right after calling here in any case.
            StopAllCoroutines();
            minigamecanvas.HideHearts();
            StartCoroutine(StartGameDelayed());

            gamestarted = true;
        }

        IEnumerator StartGameDelayed()
        {
            
            minigamecanvas.OpenGameScreen();
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenGameScreen();
            minigamecanvas.ShowTimer(); ;

            minigamecanvas.HideCornerExercise();

            minigamecanvas.HideHearts();

            // Shows the full duration before counting starts; for example, gametime 30 is
            // displayed as "30.0" using invariant culture.
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));

            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("I_HANDBALL");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_HANDBALL_THROW"));

            yield return new WaitForSeconds(1);
            // The countdown begins only after this one-second scaled wait, so the timer text holds
            // the full duration during that second.
            starttime = Time.time; // Put the STARTTIMER after showing the tutorial!




            gamestarted = true;
            tutorialshowing = false;

            yield return new WaitForSeconds(2);

            

        }

        void Timer()
        {
            // With gametime 30 and starttime 10, at Time.time 25.37 the else branch shows "4.6".
            // From Time.time 40 on, this branch pins the text to "0.0".
            if ((Time.time - starttime) >= gametime)
            { //Timer reached
                minigamecanvas.SetTimerText("0.0");

                if (callgameend == true)
                {
                    OnGameEnd();
                    callgameend = false;
                }

            }
            else
            {
                minigamecanvas.SetTimerText(((gametime) - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The 3-second wait uses scaled time, so pausing time also delays the score hand-off.
        /// </summary>
        IEnumerator GameEnding()
        {

            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);


            yield return new WaitForSeconds(3);


            // Null-conditional: if no BaseballManager is in the scene, the score is not reported
            // anywhere.
            FindObjectOfType<BaseballManager>()?.MinigameEnd(scoretextint);
        }

        public void StopGame()
        {

        }

        public void OnGameEnd()
        {
            // Also cancels StartGameDelayed if it is still running, so its late writes to
            // gamestarted and tutorialshowing cannot happen after the end.
            StopAllCoroutines();

            StartCoroutine(GameEnding());


        }

        #region ARCamera listener calls
        public void OnGestureEnded(GenericGesture gesture)
        {

        }
        public void OnGestureCompleted(GenericGesture gesture)
        {

        }

        #endregion
    }
}
