/*
 * Shows a short animated demo of the current game's exercise with the coach and a notification. It
 * closes after five seconds or once the player performs that exercise. OnEnable picks the exercise
 * from the PlayerController's game and stores its gesture name in exercise, which the
 * GestureManager callbacks compare against. Both the timeout in Update and the gesture path end in
 * CloseMoveInstruction, which ends the notification, fades the screen and deactivates the object.
 * ShowProgramSelectionInstructions runs a separate two-step menu demo.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIMoveInstructions : MonoBehaviour, GestureListener
    {
        // Move exercise instructions
        public bool autoplay = true;
        public Image exerciseImage;
        public Animator exerciseAnimator;
        public TextMeshProUGUI instructionText;
        private readonly float duration = 5.0f; // 5 sec
        private UIGameplay uiGameplay;
        private string exercise;
        private bool exerciseDone = false;
        private float visibleTime;

        void Start()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
            }
        }

        private void Update() {
            if (!autoplay)
                return;

            // Unscaled time keeps the timeout running even when the game's time scale is 0.
            visibleTime += Time.unscaledDeltaTime;
            // CloseMoveInstruction zeroes visibleTime before its first yield, so this starts one
            // close per timeout rather than one per frame.
            if (visibleTime > duration)
            {
                StartCoroutine(CloseMoveInstruction());
            }
        }

        private void OnEnable()
        {
            if (!autoplay)
                return;

            var playerController = FindObjectOfType<PlayerController>();
            if (!playerController)
            {
                Debug.LogError("UIMoveInstruction: No PlayerController found");
                StartCoroutine(CloseMoveInstruction());
                return;
            }

            // Stops any close or menu sequence left running from an earlier showing before setting
            // up a new one.
            StopAllCoroutines();

            if (UIController.instance.uiGameplay)
            {
                uiGameplay = UIController.instance.uiGameplay.GetComponent<UIGameplay>();
            }

            uiGameplay.uiCoach.gameObject.SetActive(true);
            uiGameplay.uiCoach.HideExercise();
            uiGameplay.uiCoach.coachObject.SetActive(true);
            uiGameplay.uiCoach.coachRobotController.PointToRight();
            string triggerName = "", localizationText = "";

            switch (playerController.game)
            {
                case Game.Squat:
                    exercise = "squat";
                    triggerName = "Squat";
                    localizationText = "I_SQUAT_CORRECT";
                    break;
                case Game.Walk:
                    exercise = "step";
                    triggerName = "Walk";
                    localizationText = "I_WALK";
                    break;
                case Game.Paddle:
                    exercise = "leanright";
                    triggerName = "Surf";
                    localizationText = "I_PADDLE";
                    break;
                default:
                    exercise = "step";
                    triggerName = "Walk";
                    localizationText = "I_WALK";
                    break;
            }

            UIController.instance.Notify(LocalizationManager.instance.GetText(localizationText), 10.0f, true);
            exerciseAnimator.SetTrigger(triggerName);

            exerciseDone = false;
            // Both resets make each showing start a fresh five-second window and require a new
            // gesture.
            visibleTime = 0.0f;
        }

        /// <summary>
        /// Real-time waits let the cheer and fade finish even while time is paused; with cheer set,
        /// about 2.2 seconds pass before the fade starts.
        /// </summary>
        public IEnumerator CloseMoveInstruction(bool cheer = false) {
            visibleTime = 0.0f;
            UIController.instance.EndNotification();

            if (cheer)
            {
                yield return new WaitForSecondsRealtime(0.2f);
                uiGameplay.uiCoach.CoachCheer();
                yield return new WaitForSecondsRealtime(2.0f);
            }

            UIController.instance.TransitionFade();
            yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);
            uiGameplay.uiCoach.coachObject.SetActive(false);
            gameObject.SetActive(false);
        }

        public void ShowProgramSelectionInstructions()
        {
            StopAllCoroutines();
            StartCoroutine(MoveInstructionPrograms());
        }

        /// <summary>
        /// Plays two arm cues for five real seconds each, then hides the object, about ten seconds
        /// in all.
        /// </summary>
        IEnumerator MoveInstructionPrograms()
        {
            exerciseAnimator.SetTrigger("MenuArmExtend");
            instructionText.text = LocalizationManager.instance.GetText("P_INSTRUCTION_NEXT");
            yield return new WaitForSecondsRealtime(5.0f);

            exerciseAnimator.SetTrigger("MenuArmRaise");
            instructionText.text = LocalizationManager.instance.GetText("P_INSTRUCTION_SELECT");
            yield return new WaitForSecondsRealtime(5.0f);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets exercise the same way as OnEnable, then retriggers the animation every four real
        /// seconds until the coroutine is stopped, for example by StopAllCoroutines.
        /// </summary>
        IEnumerator MoveInstructions(Game gamemode)
        {
            float exerciseLoopDuration = 4.0f;
            string triggerName = "";

            switch (gamemode)
            {
                case Game.Squat:
                    exercise = "squat";
                    triggerName = "Squat";
                    break;
                case Game.Walk:
                    exercise = "step";
                    triggerName = "Walk";
                    break;
                case Game.Paddle:
                    exercise = "leanright";
                    triggerName = "Surf";
                    break;
                default:
                    exercise = "step";
                    triggerName = "Walk";
                    break;
            }

            while (true)
            {
                exerciseAnimator.SetTrigger(triggerName);
                yield return new WaitForSecondsRealtime(exerciseLoopDuration);
            }
        }

        /// <summary>
        /// Only marks the gesture done; the close waits for the matching end event below.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (gesture.Name == exercise)
            {
                exerciseDone = true;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
            if (gesture.Name == exercise)
            {
                // A close needs a completed gesture followed by its end while the component is
                // active; clearing the flag keeps one gesture from closing twice.
                if (exerciseDone && isActiveAndEnabled)
                {
                    exerciseDone = false;
                    StartCoroutine(CloseMoveInstruction());
                }
            }
        }
    }
}
