/*
 * Runs a timed fishing minigame driven by arm-lift gestures. ShowTutorial loops the instructions
 * until the player closes them. StartGame then waits one second, starts the 45-second clock and
 * hooks a first fish two seconds later. A hooked fish keeps biting until a lift gesture reaches
 * TryToPull, which scores the catch and, through CatchFishAnimation, schedules the next hook from
 * the remaining time. Update draws the line, counts down and calls OnGameEnd, whose coroutine
 * shows the end screen and hands the points to the GenericMinigameManager on the same GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class FishingPier : MonoBehaviour, GestureListener, IMinigame
    {
        public GameObject splashParticlePrefab;
        public GameObject fishModel;
        public SpriteRenderer fishLiftSpriteRenderer;
        /// <summary>
        /// Resting local position of the lift sprite, cached in Start so Update can bob the sprite
        /// around a fixed point instead of letting it drift.
        /// </summary>
        private Vector3 fishLiftSpritePosition;
        public TextMeshProUGUI notificationText;
        public Transform lineTop;
        public Transform fishFlyStartPoint;
        public Animator poleAnimator;
        public Animator fishCatchAnimator;
        public AudioClip splashSound;
        public AudioClip smallSplashSound;
        public AudioClip pullSound;
        public ParticleSystem ripples;
        public AudioListener listener;
        public Transform baitModel;
        private LineRenderer lineRenderer;
        public bool fishHooked;
        private float fishUnHookTimer;
        public Animator baitAnimator;
        private float latestPull;
        private bool tutorialShowing;
        private bool catchingFish;
        private bool gameEnding;
        /// <summary>
        /// Stays zero until StartGameRoutine finishes its one-second delay, and Update only counts
        /// down once it is positive.
        /// </summary>
        private float gameStartTime;
        /// <summary>
        /// Running score: each catch adds 10 to 14, and the total goes to the end screen and to the
        /// manager.
        /// </summary>
        private int points;
        private readonly float gameDuration = 45f;
        private PoseNetPoseDecoder poseNet;
        private UIMinigameCanvas minigameCanvas;

        void Start()
        {
            this.fishLiftSpritePosition = fishLiftSpriteRenderer.transform.localPosition;
            this.fishLiftSpriteRenderer.enabled = false;

            this.RegisterGestures();

            this.lineRenderer = this.lineTop.GetComponent<LineRenderer>();
            this.fishModel.SetActive(false);
        }

        void Update()
        {
            // Both tutorialShowing and gameEnding freeze line drawing, bobbing and the countdown;
            // tutorialShowing also stays true through the first second of StartGameRoutine.
            if (this.tutorialShowing)
            {
                return;
            }

            if (this.gameEnding)
            {
                return;
            }

            // Stretches the line from the rod tip to just above the bait every frame, so it
            // follows the bait animation.
            lineRenderer.SetPositions(new []
                {this.lineTop.transform.position, this.baitModel.position + Vector3.up * 0.1f});

            if (this.fishLiftSpriteRenderer.enabled)
            {
                // Moves the sprite up to 0.2 units above and below its cached position, one full
                // cycle about every 3.14 seconds because the sine takes twice the time.
                this.fishLiftSpriteRenderer.transform.localPosition = this.fishLiftSpritePosition +
                                                                      Mathf.Sin(Time.time * 2) * Vector3.up * 0.2f;
            }

            // update time in game
            if (this.gameStartTime > 0)
            {
                // After 45 seconds OnGameEnd sets gameEnding, so later frames return early and
                // this branch runs only once. For example, 30 seconds in, the timer text reads
                // 15.0.
                if (Time.time - this.gameStartTime > this.gameDuration)
                {
                    this.OnGameEnd();
                    this.minigameCanvas.SetTimerText("0.0");
                }

                this.minigameCanvas.SetTimerText((this.gameDuration - (Time.time - this.gameStartTime)).ToString("0.0"));
            }
        }

        public void Bite()
        {
            // Without a bait animator the bite plays neither its animation nor its sound.
            if (this.baitAnimator == null)
            {
                return;
            }

            this.baitAnimator.SetTrigger("Bite");
            AudioController.PlayClipAt(this.smallSplashSound, this.fishFlyStartPoint.position, 1, 1);
        }

        public bool Pull()
        {
            // Rejects a pull that comes less than one second after the previous successful one;
            // latestPull is only updated when the bait animator exists.
            if (Time.time - this.latestPull < 1)
            {
                return false;
            }

            // The rod animates even when the bait animator is missing, but the method then returns
            // false.
            if (this.poleAnimator != null)
            {
                this.poleAnimator.SetTrigger("Pull");
            }

            if (this.baitAnimator == null)
            {
                return false;
            }

            this.baitAnimator.SetTrigger("Pull");
            this.latestPull = Time.time;

            return true;
        }

        /// <summary>
        /// Called for either lift gesture. It is ignored for the frame a catch is being set up and
        /// after the game has ended. Without a hooked fish it only plays the empty pull sound.
        /// </summary>
        public void TryToPull()
        {
            if (this.catchingFish)
            {
                return;
            }

            if (this.gameEnding)
            {
                return;
            }

            if (fishHooked)
            {
                // Unhooking first ends the FishHookedAnimation loop at its next check and hides
                // the lift sprite. The result of Pull is not checked, so a hooked fish is caught
                // even inside the one-second pull cooldown.
                this.fishHooked = false;
                this.fishLiftSpriteRenderer.enabled = false;
                this.Pull();
                this.CatchFish();
            }
            else
            {
                AudioController.PlayClipAt(this.pullSound, this.fishFlyStartPoint.position, 1, 1);
            }
        }

        private void CatchFish()
        {
            AudioController.PlayClipAt(this.splashSound, this.fishFlyStartPoint.position, 1, 1);
            // Blocks TryToPull until CatchFishAnimation clears the flag one frame later.
            this.catchingFish = true;
            // Integer Random.Range excludes the upper bound, so each catch adds 10 to 14.
            this.points += 10 + UnityEngine.Random.Range(0, 5);

            fishModel.SetActive(true);

            GameObject particle = Instantiate(splashParticlePrefab);
            particle.transform.position = this.ripples.transform.position;

            // The splash effect is removed after eight seconds.
            Destroy(particle, 8f);

            // Later bite and pull sounds play from this spot, because fishFlyStartPoint is their
            // source position.
            this.fishFlyStartPoint.position = this.ripples.transform.position;

            this.StartCoroutine(ShowNotification(LocalizationManager.instance.GetText("I_FISHING_NICE_CATCH"), 2));

            // The voice plays only while the total is between 16 and 29. For example, a first
            // catch of 12 stays silent, a second catch of 11 brings the total to 23 and triggers
            // it, and a third catch pushes the total past 29.
            if (points > 15 && points < 30)
            {
                AudioController.instance.PlayLocalizedVoice("Fishing_Nice_Catch");
            }

            this.StartCoroutine(this.CatchFishAnimation());
        }

        IEnumerator CatchFishAnimation()
        {
            // Fires Start and then, one frame later, Catch on the catch animator, before
            // scheduling the next bite from the remaining time.
            this.fishCatchAnimator.SetTrigger("Start");
            yield return null;
            this.fishCatchAnimator.SetTrigger("Catch");
            this.catchingFish = false;
            float timeLeft = this.gameDuration - (Time.time - this.gameStartTime);
            // With more than 18 seconds left, the next fish comes in 7 to 15 seconds. With 8 to 18
            // seconds left, it bites 5 seconds before the end, so 12 seconds left gives a 7-second
            // wait. With 8 or less, no more fish come.
            if (timeLeft > 18)
            {
                this.StartCoroutine(this.HookFishAfter(UnityEngine.Random.Range(7f, 15f)));
            }
            else if (timeLeft > 8)
            {
                this.StartCoroutine(this.HookFishAfter(timeLeft - 5));
            }
        }

        IEnumerator HookFishAfter(float seconds)
        {
            // Zero or negative delays are raised to 0.1 seconds.
            if (seconds <= 0)
            {
                seconds = 0.1f;
            }

            yield return new WaitForSeconds(seconds);
            this.fishHooked = true;
            this.StartCoroutine(this.FishHookedAnimation());
        }

        IEnumerator FishHookedAnimation()
        {
            // Repeats the bite cue and ripples every 2 to 4 seconds until TryToPull clears
            // fishHooked or the coroutines are stopped.
            while (this.fishHooked)
            {
                this.Bite();
                ripples.Play();
                yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));
            }
        }


        IEnumerator Tutorial()
        {
            // Cycles the instruction and the raise-hand prompt every eight real-time seconds,
            // unaffected by time scale. The loop normally ends when StartGame stops all
            // coroutines; the lines after it run only if tutorialShowing becomes false during a
            // wait.
            this.tutorialShowing = true;
            this.minigameCanvas.OpenTutorial();
            while (tutorialShowing)
            {
                this.minigameCanvas.ShowTutorialExerciseInstruction();
                this.minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_FISHING_GAME"));
                this.minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText(
                    "I_FISHING_TUTORIAL_PULL"));
    
                this.minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("MenuArmRaise");
                AudioController.instance.PlayLocalizedVoice("Fishing_Lift_Rod");
                yield return new WaitForSecondsRealtime(4f);
    
                this.minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4f);
            }
            this.minigameCanvas.CloseTutorial();
            this.StartGame();

        }
        
        IEnumerator TutorialCloseChecker()
        {
            // Waits one frame before polling, then starts the game as soon as the canvas reports
            // the tutorial closed.
            yield return null;
            while (this.tutorialShowing)
            {
                if (this.minigameCanvas.PlayerClosedTutorial())
                {
                    this.minigameCanvas.CloseTutorial();
                    this.StartGame();
                    yield break;
                }
                yield return null;
            }
        }
        
        public void ShowTutorial()
        {
            // The canvas is fetched lazily from UIController on first use.
            if (this.minigameCanvas == null && UIController.instance != null)
            {
                this.minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            
            // Stops any running game or tutorial coroutines so the tutorial begins from a clean
            // state.
            this.StopAllCoroutines();
            this.minigameCanvas.EnableCanvas();
            this.StartCoroutine(this.Tutorial());

            this.StartCoroutine(this.TutorialCloseChecker());
        }

        private IEnumerator StartGameRoutine()
        {
            // Sets up the game screen, then after one second of scaled time clears tutorialShowing
            // and stores the start time. The 45-second countdown therefore begins only after this
            // delay, and the first fish is hooked two seconds later.
            this.StartCoroutine(this.ShowNotification(LocalizationManager.instance.GetText("I_FISHING_CATCH"), 2));

            this.minigameCanvas.OpenGameScreen();
            this.minigameCanvas.HideHearts();

            this.minigameCanvas.ShowTimer();
            this.minigameCanvas.SetCornerExerciseText(LocalizationManager.instance.GetText("I_FISHING_FISH"));
            this.minigameCanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
            this.minigameCanvas.SetTimerText(this.gameDuration.ToString("0.0"));
            yield return new WaitForSeconds(1);

            this.tutorialShowing = false;
            this.gameStartTime = Time.time;
            this.StartCoroutine(this.HookFishAfter(2f));
        }

        public void StartGame()
        {
            if (this.minigameCanvas == null && UIController.instance != null)
            {
                this.minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            this.StopAllCoroutines();
            // Keeps Update frozen until StartGameRoutine finishes its delay.
            this.tutorialShowing = true;
            this.StartCoroutine(this.StartGameRoutine());
        }

        public void StopGame()
        {
            // Halts all coroutines but leaves flags and points unchanged.
            this.StopAllCoroutines();
        }

        IEnumerator GameEnding()
        {
            // Shows the end screen with stars computed from the points, waits three seconds,
            // closes the canvas and then reports the points.
            this.minigameCanvas.OpenEndScreen("");
            this.minigameCanvas.SetEndStars(points);
            
            yield return new WaitForSeconds(3);
            this.minigameCanvas.DisableCanvas();
            GetComponent<GenericMinigameManager>()?.MinigameEnd(points);
            
        }

        private void OnGameEnd()
        {
            // Setting gameEnding first stops Update and TryToPull. Stopping the coroutines ends
            // the hook loops and any pending notification, whose own clearing step would no longer
            // run, so the text is cleared here.
            this.gameEnding = true;
            this.StopAllCoroutines();
            this.notificationText.text = "";
            this.StartCoroutine(this.GameEnding());
        }

        IEnumerator ShowNotification(string notification, float duration)
        {
            // still last one going
            if (this.notificationText.text != "")
            {
                yield break;
            }
            
            this.notificationText.text = notification;
            yield return new WaitForSecondsRealtime(duration);
            this.notificationText.text = "";
        }

        private void OnDestroy()
        {
            this.UnRegisterGestures();
        }

        private void RegisterGestures()
        {
            // With no GestureManager, nothing is registered and lift gestures never arrive.
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new FishingHandLiftRightGesture());
                GestureManager.instance.RegisterGesture(new FishingHandLiftLeftGesture());
            }
        }

        private void UnRegisterGestures()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveGesture(new FishingHandLiftRightGesture());
                GestureManager.instance.RemoveGesture(new FishingHandLiftLeftGesture());
                GestureManager.instance.RemoveListener(this);
            }
        }
        
        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Both lift gestures lead to the same pull.
            if (gesture.Name == "fishinghandliftright")
            {
                this.TryToPull();
            }
            if (gesture.Name == "fishinghandliftleft")
            {
                this.TryToPull();
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
