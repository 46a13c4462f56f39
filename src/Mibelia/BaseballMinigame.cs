/*
 * Runs a timed batting round. A keyboard key or a low-throw gesture from either hand triggers the
 * bat animation, and a collision helper on the ball adds points to scoretextint each time the bat
 * strikes it. ShowTutorial loops the instructions until the player closes them. StartGame then
 * opens the game screen and, one second later, records starttime and sets gamestarted, after which
 * Update counts down through Timer. When time runs out, OnGameEnd runs once, shows stars for the
 * score and after three seconds hands the score to the BaseballManager.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Globalization;
using System;
using Random = UnityEngine.Random;

namespace Mibelia
{
    public class BaseballMinigame : MonoBehaviour, GestureListener
    {
        PoseNetPoseDecoder poseNet;
        bool tutorialShowing = false;
        public int points;
        float startTime;

        bool gameEnding;

        public Animator animator;
        [SerializeField]
        private int gametime;
        private bool readyToSwing;

        public GameObject ball;
        public Rigidbody rb;
        public GameObject bat;

        public TennisBallCollisionCheck collisioncheck;
        public GameObject bar;

        /// <summary>
        /// Set for two seconds by the collision helper after the ball is reset; while it is true,
        /// neither the key nor a gesture can swing.
        /// </summary>
        public bool cooldown = false;

        public float starttime;
        public bool gamestarting;
        public bool gamestarted;
        public bool gameended;
        public bool tutorialshowing;
        public UIMinigameCanvas minigamecanvas;
        /// <summary>
        /// Running score, raised by 10 per hit by the collision helper and passed to the end screen
        /// and to the manager.
        /// </summary>
        public int scoretextint;

        public bool customerrighthandOK;
        public bool customerlefthandOK;
        /// <summary>
        /// Guards Timer so that OnGameEnd fires only once after time runs out; it starts true in
        /// Start.
        /// </summary>
        public bool callgameend;


        void Start()
        {
            // Gestures are registered only when a GestureManager exists, so without one the game
            // can only be played with the keyboard key.
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new LowThrowLeftGesture());
                GestureManager.instance.RegisterGesture(new LowThrowRightGesture());
            }

            callgameend = true;
        }

        // Update is called once per frame
        void Update()
        {

            // Keyboard swing for play without pose input; unlike the gestures, it does not require
            // gamestarted.
            if (Input.GetKeyDown(KeyCode.W) && !cooldown)
            {
                MoveBat();
            }

            if (gamestarted)
            {
                Timer();
            }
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
        /// The swing is driven only by the animator trigger; hits are detected by the ball's
        /// trigger collider in TennisBallCollisionCheck, not here.
        /// </summary>
        void MoveBat()
        {
            animator.SetTrigger("Trigger");
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (tutorialShowing) return;
            if (gameEnding) return;

            // Both hands swing the same way; a gesture counts only after the round has started and
            // outside the post-reset cooldown.
            switch (gesture.Name)
            {
                case "lowthrowleft":
                    if (gamestarted && !cooldown)
                    {
                        MoveBat();
                    }
                    break;
                case "lowthrowright":
                    if (gamestarted && !cooldown)
                    {
                        MoveBat();
                    }
                    break;
            }
        }

        public void ShowTutorial()
        {
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            // Both coroutines run side by side: one cycles the tutorial pages, the other polls for
            // the close action.
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        private IEnumerator Tutorial()
        {
            tutorialshowing = true;
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenTutorial();

            // Loops until StopAllCoroutines in StartGame ends it, alternating 4 s of instructions
            // with 4 s of the raise-hand prompt in real time, so it keeps running even when
            // timeScale is zero.
            while (true)
            {
                minigamecanvas.ShowTutorialExerciseInstruction();
                minigamecanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_BASEBALL"));

                minigamecanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_BASEBALL_TUTORIAL"));
                yield return new WaitForSecondsRealtime(4.0f);

                minigamecanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4.0f);
            }
        }

        private IEnumerator TutorialCloseChecker()
        {
            // Waits one frame so the Tutorial coroutine has opened the canvas before the first
            // poll.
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

        public void StartGame()
        {
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }
            // Stops the tutorial loop and the close checker before the delayed start begins.
            StopAllCoroutines();
            minigamecanvas.HideHearts();
            StartCoroutine(StartGameDelayed());

            bar.SetActive(true);

        }

        private IEnumerator StartGameDelayed()
        {
            minigamecanvas.OpenGameScreen();
            minigamecanvas.EnableCanvas();
            minigamecanvas.OpenGameScreen();
            minigamecanvas.ShowTimer();
            minigamecanvas.HideCornerExercise();
            minigamecanvas.HideHearts();
            minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));

            minigamecanvas.GetCornerExerciseAnimator().SetTrigger("I_HANDBALL");
            minigamecanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_HANDBALL_THROW"));

            // The clock starts only after this one-second delay, and starttime is taken
            // afterwards, so the player gets the full gametime.
            yield return new WaitForSeconds(1);

            starttime = Time.time;
            gamestarted = true;

            tutorialshowing = false;
            yield return new WaitForSeconds(2f);
        }

        private void Timer()
        {
            // Example: with gametime 60 and starttime 10, Time.time 25 displays 45.0; from 70 on,
            // the text stays at 0.0. The invariant culture keeps the dot as the decimal separator.
            if (Time.time - starttime >= gametime)
            {
                minigamecanvas.SetTimerText("0.0");
                if (callgameend)
                {
                    OnGameEnd();
                    callgameend = false;
                }
            }
            else
            {
                minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
            }
        }

        private IEnumerator GameEnding()
        {
            minigamecanvas.OpenEndScreen();
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3f);
            // Waits three seconds so the end screen is visible, then reports the score; if the
            // scene has no BaseballManager, the report is skipped.
            BaseballManager baseball = FindObjectOfType<BaseballManager>();
            baseball?.MinigameEnd(scoretextint);
        }

        public void StopGame()
        {
        }

       

        public void OnGameEnd()
        {
            // Cancels the delayed start if it is still pending, then shows the end screen.
            StopAllCoroutines();
            StartCoroutine(GameEnding());
        }

        public void OnGestureEnded(GenericGesture gesture)
        {

        }
    }
}
