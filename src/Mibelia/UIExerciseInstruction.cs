/*
 * Plays the exercise animation and sets the instruction text for a game mode on one assigned
 * animator and label. Each mode maps to a trigger hash and a text, and most texts come from
 * LocalizationManager keys. Sit and Stand programs get arm swings in place of walking. Nothing
 * happens unless both the animator and the label are assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIExerciseInstruction : MonoBehaviour
    {
        /// <summary>
        /// Trigger names are hashed once per instance, so SetTrigger takes an int instead of
        /// hashing the string on every call.
        /// </summary>
        private readonly int animationWalk = Animator.StringToHash("Walk");
        private readonly int animationSurf = Animator.StringToHash("Surf");
        private readonly int animationSquat = Animator.StringToHash("Squat");
        private readonly int animationHandRaise = Animator.StringToHash("HandRaise");
        private readonly int animationHandSwing = Animator.StringToHash("HandSwing");
        private readonly int animationMenuArmExtend = Animator.StringToHash("MenuArmExtend");
        private readonly int animationMenuArmRaise = Animator.StringToHash("MenuArmRaise");
        private readonly int animationClimb = Animator.StringToHash("Climb");
        private readonly int animationJump = Animator.StringToHash("Jump");
        private readonly int animationFly = Animator.StringToHash("Fly");
        private readonly int animationWindmill = Animator.StringToHash("Windmill");
        private readonly int animationInternalRotation = Animator.StringToHash("InternalRotation");
        private readonly int animationExternalRotation = Animator.StringToHash("ExternalRotation");
        private readonly int animationDartThrow = Animator.StringToHash("DartThrow");

        public Animator exerciseAnimator;
        public TextMeshProUGUI exerciseText;

        public void ShowExerciseForMode(Game gamemode)
        {
            // Either reference missing makes the whole call a no-op, so no partial update leaves
            // the text and animation out of step.
            if (!exerciseAnimator)
            {
                return;
            }

            if (!exerciseText)
            {
                return;
            }

            switch (gamemode)
            {
                case Game.Squat:
                    exerciseAnimator.SetTrigger(animationSquat);
                    exerciseText.text = LocalizationManager.instance.GetText("I_SQUAT_DODGE0");
                    break;

                case Game.Walk:
                // Modes without a case, such as Paddle's neighbours Climb, Stairs and Jump, have
                // their own branches below; any remaining value, such as HandPedal, lands in this
                // walk branch.
                default:
                    // Sit and Stand programs get the HandSwing animation and the arm text in place
                    // of walking.
                    if (MibevikData.Instance.program == Program.Sit || MibevikData.Instance.program == Program.Stand)
                    {
                        exerciseAnimator.SetTrigger(animationHandSwing);
                        exerciseText.text = LocalizationManager.instance.GetText("I_WALK_ARMS");
                    }
                    else
                    {
                        exerciseAnimator.SetTrigger(animationWalk);
                        exerciseText.text = LocalizationManager.instance.GetText("I_WALK");
                    }
                    break;

                case Game.Paddle:
                    exerciseAnimator.SetTrigger(animationSurf);
                    exerciseText.text = LocalizationManager.instance.GetText("I_PADDLE");
                    break;

                case Game.Climb:
                    exerciseAnimator.SetTrigger(animationClimb);
                    exerciseText.text = LocalizationManager.instance.GetText("I_CLIMB");
                    break;

                case Game.Stairs:
                    // Stairs reuses the Walk animation with its own text.
                    exerciseAnimator.SetTrigger(animationWalk);
                    exerciseText.text = LocalizationManager.instance.GetText("I_STAIRS");
                    break;

                case Game.Jump:
                    exerciseAnimator.SetTrigger(animationJump);
                    exerciseText.text = LocalizationManager.instance.GetText("I_JUMP");
                    break;

                case Game.Flap:
                    exerciseAnimator.SetTrigger(animationFly);
                    exerciseText.text = LocalizationManager.instance.GetText("I_FLY");
                    break;

                case Game.Windmill:
                    exerciseAnimator.SetTrigger(animationWindmill);
                    // These three modes set their text directly instead of looking it up through
                    // LocalizationManager, so it does not change with the language.
                    exerciseText.text = "Windmill arms";
                    break;

                case Game.InternalRotation:
                    exerciseAnimator.SetTrigger(animationInternalRotation);
                    exerciseText.text = "Internal rotation\nKeep body still. Only utilize your shoulder";
                    break;

                case Game.ExternalRotation:
                    exerciseAnimator.SetTrigger(animationExternalRotation);
                    exerciseText.text = "External rotation\nKeep body still. Only utilize your shoulder";
                    break;

            }
        }
    }
}
