/*
 * Shows exercise instructions and a cheering coach over gameplay, switching them on and off behind
 * a glow flash. ShowExerciseForMode queues UIController notifications and passes open and close
 * methods as callbacks. Those methods start coroutines that light uiGlowFlash and wait its appear
 * time. They then activate or hide exerciseObject or coachObject and fire an animator trigger on
 * the portrait or landscape layout picked in OnEnable. The exerciseShown flags allow one
 * instruction per mode until they are reset; with permanentExerciseInstruction set, the
 * instruction is shown directly instead. CoachCheer is throttled to one request per cheerWait
 * seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UICoach : MonoBehaviour
	{
        /// <summary>
        /// Filled in by GetRobotController when left empty; a null value is tolerated, and the
        /// coach then appears without invoking Cheer.
        /// </summary>
        public RobotController coachRobotController;

		/// <summary>
		/// While exerciseObject is active, CoachCheer and CoachInform return at once; the open and
		/// close coroutines toggle it once the glow peaks.
		/// </summary>
		public GameObject exerciseObject;
		public GameObject coachObject;

        /// <summary>
        /// Activated before every overlay swap; its glowAppearTime is how long the coroutines wait
        /// before changing what is on screen, so the swap lands at full glow.
        /// </summary>
        public UIGlowFlash uiGlowFlash;

        public Sprite[] exerciseSprites;

        /// <summary>
        /// When set, ShowExerciseForMode hands off to ShowPermanentForMode, which shows the
        /// instruction directly on every call, with no notification and no once-per-mode tracking.
        /// </summary>
        public bool permanentExerciseInstruction;

        [Header("Portrait exercise")]
        public GameObject portraitExerciseInstructions;
        public Animator exerciseAnimator;
		public Image exerciseImage;
        public TextMeshProUGUI exerciseText;
		public Image textBox;

		[Header("Landscape exercise")]
        public GameObject landscapeExerciseInstructions;
        public Animator landscapeExerciseAnimator;
		public Image landscapeExerciseImage;
        public TextMeshProUGUI landscapeExerciseText;
		public Image landscapeTextBox;

        public GameObject landscapePose;
        public GameObject portraitPose;

		[Header("Timings")]
		public float exerciseImageVisibleDuration = 4f;
		public float coachImageVisibleDuration = 3f;

        private UIGameplay uiGameplay;

		/// <summary>
		/// Indexed by (int)Game, so it relies on the Game values running from 0 to count minus 1.
		/// It stays null until Start allocates it.
		/// </summary>
		private bool[] exerciseShown;

		// Only ask for cheers sometimes
		private readonly float cheerWait = 5f;
		/// <summary>
		/// Starts at 0, so no cheer is allowed until Time.time reaches cheerWait; for example, at 3
		/// s the check 3 - 0 &lt; 5 blocks it.
		/// </summary>
		private float lastCheerTime;

		/// <summary>
		/// Point at the portrait or landscape animator and text chosen in OnEnable; every trigger
		/// and instruction text in this class goes through them.
		/// </summary>
		private Animator currentExerciseAnimator;
		private TextMeshProUGUI currentExerciseText;

        void Start()
        {
            // One flag per game mode, indexed by the Game enum value.
            exerciseShown = new bool[System.Enum.GetValues(typeof(Game)).Length];
            ResetExercisesShown();
            GetRobotController();
            // The coach and glow start hidden; the coroutines below are the only code here that
            // activates them.
            coachObject.SetActive(false);
            uiGlowFlash.gameObject.SetActive(false);
            // The true argument lets GetComponentInChildren find UIGameplay even while it is
            // inactive.
            uiGameplay = UIController.instance.GetComponentInChildren<UIGameplay>(true);
        }

        void OnEnable()
        {
            // Width over height above 1 selects landscape, and a square screen counts as portrait;
            // for example, 1920x1080 gives 1.78, which is landscape.
            if ((float)Screen.width / Screen.height > 1f)
            {
                portraitExerciseInstructions.SetActive(false);
                landscapeExerciseInstructions.SetActive(true);

                currentExerciseAnimator = landscapeExerciseAnimator;
                currentExerciseText = landscapeExerciseText;

                landscapePose.SetActive(true);
                portraitPose.SetActive(false);
            }
            else
            {
                portraitExerciseInstructions.SetActive(true);
                landscapeExerciseInstructions.SetActive(false);

                currentExerciseAnimator = exerciseAnimator;
                currentExerciseText = exerciseText;

                landscapePose.SetActive(false);
                portraitPose.SetActive(true);
            }

            // Cancels any flash coroutine left over from before the object was disabled, then
            // clears the text so no stale instruction shows in the new layout.
            StopAllCoroutines();
            currentExerciseText.text = "";

            GetRobotController();
        }

        void Update()
        {
            
        }

        public void OpenCoachCheer()
        {
            System.Action coach = null;
            // The cheer action is only built when a controller exists; OpenCoachAction invokes it
            // after the glow, once the coach is visible.
            if (coachRobotController)
            {
                coach = coachRobotController.Cheer;
            }
            StartCoroutine(OpenCoachAction(coach));

            coachRobotController?.Cheer();
        }

        public void CloseCoach()
        {
            StartCoroutine(CloseCoachFlash());
        }

        public void CoachCheer()
        {
            // Four guards run in this order, and each one suppresses the cheer: an exercise
            // instruction on screen, the coach already shown, the gameplay warning visible, or a
            // cheer within the last cheerWait seconds.
            if (exerciseObject.activeSelf)
            {
                return;
            }

            // Only coach in game
            if (coachObject.activeSelf)
            {
                return;
            }

            // Avoid informing player when they are doing something wrong
            if (uiGameplay.warningImage.IsActive())
            {
                return;
            }

            if (Time.time - lastCheerTime < cheerWait)
            {
                return;
            }

            lastCheerTime = Time.time;

            // Hands Notify a random DODGE text, plus OpenCoachCheer and CloseCoach to call back;
            // those run the glow-and-swap coroutines for the coach.
            UIController.instance.Notify(LocalizationManager.instance.GetRandomText("DODGE"), 1.2f, false, null, 
                OpenCoachCheer, CloseCoach, false);
        }

        public void CoachInform()
        {
            if (exerciseObject.activeSelf)
            {
                return;
            }

            // Avoid informing player when they are doing something wrong
            if (uiGameplay.warningImage.IsActive())
            {
                return;
            }

        }

        /// <summary>
        /// Null-safe, so it can be called before Start allocates the array; clearing the flags lets
        /// every mode's instructions be shown again.
        /// </summary>
        public void ResetExercisesShown()
		{
			if(exerciseShown == null)
			{
				return;
			}

			for(int i = 0; i < exerciseShown.Length; i++)
			{
				exerciseShown[i] = false;
			}
		}

		public void HideExercise()
		{
            // Coroutines are stopped first so that a pending open coroutine cannot reactivate the
            // exercise or the coach after they are hidden here.
            StopAllCoroutines();

            exerciseObject.SetActive(false);

            // Both layouts are hidden; only OnEnable turns one of them back on.
            portraitExerciseInstructions.SetActive(false);
            landscapeExerciseInstructions.SetActive(false);

            uiGlowFlash.gameObject.SetActive(false);
            coachObject.SetActive(false);
        }

        /// <summary>
        /// Queues the notifications for a mode the first time it is requested. Their callbacks open
        /// and close the exercise overlay through the glow coroutines.
        /// </summary>
        public void ShowExerciseForMode(Game gamemode)
		{
            if (permanentExerciseInstruction)
            {
                ShowPermanentForMode(gamemode);
                return;
            }

            // A null array means Start has not run yet, and the request is dropped rather than
            // shown.
            if (exerciseShown != null)
			{
				// The flag is set before any notification is queued, so a second call for the same
				// mode returns here.
				if(!exerciseShown[(int)gamemode])
				{
					exerciseShown[(int)gamemode] = true;
				}
				else
				{
					return;
				}
			}
			else
			{
				return;
			}

            // Only Squat, Walk and Paddle have their own cases; any other mode, such as Climb or
            // HandPedal, falls to default and gets the walk instruction.
            switch (gamemode)
            {
                case Game.Squat:
                    {
						System.Action coach = OpenExerciseSquat;
						System.Action button = CloseExercise;
						string instructionTextName = "I_SQUAT_DODGE0";

                        UIController.instance.Notify(
							LocalizationManager.instance.GetText(instructionTextName), 3f, false, null, coach, button, false);
                    }
                    break;

				case Game.Walk:
                default:
                    {
						string instructionTextName = "NONE";
                        // Sit and Stand programs swap in the arm text, matching the HandSwing
                        // trigger that OpenExerciseForMode picks for those programs.
                        if (MibevikData.Instance.program == Program.Sit || MibevikData.Instance.program == Program.Stand)
                        {
                            instructionTextName = "I_WALK_ARMS";
                        }
                        else
                        {
                            instructionTextName = "I_WALK";
                        }

						System.Action coach = OpenExerciseWalk;
                        System.Action button = CloseExercise;

						UIController.instance.Notify(
							LocalizationManager.instance.GetText(instructionTextName), 3f, false, null, coach, button, false);
						break;
					}

				case Game.Paddle:
					{
						System.Action coach = OpenExerciseSurf;
						System.Action button = CloseExercise;

						UIController.instance.Notify(
							LocalizationManager.instance.GetText("I_PADDLE"), 3f, false, null, coach, button, false);
						break;
					}
			}

            // Show gem acquiring instructions first time playing Squat
			if (gamemode == Game.Squat)
			{
				// This notification follows the squat one, so a first Squat request queues two
				// instructions; the second one uses the HandRaise trigger.
				System.Action coach = OpenExerciseStars;
				System.Action button = CloseExercise;

				UIController.instance.Notify(
					LocalizationManager.instance.GetText("I_GEMS"), 3f, false, null, coach, button, false);
			}
		}

        /// <summary>
        /// Sets the trigger and text straight on the OnEnable layout, with no glow and no
        /// notification, and leaves exerciseShown untouched. Modes without a case, such as
        /// HandPedal, fall to the walk branch.
        /// </summary>
        public void ShowPermanentForMode(Game gamemode)
        {
            switch (gamemode)
            {
                case Game.Squat:

                    exerciseObject.SetActive(true);
                    currentExerciseAnimator.SetTrigger("Squat");
                    currentExerciseText.text = LocalizationManager.instance.GetText("I_SQUAT_DODGE0");
                    break;

                case Game.Walk:
                default:
                    
                    if (MibevikData.Instance.program == Program.Sit || MibevikData.Instance.program == Program.Stand)
                    {
                        exerciseObject.SetActive(true);
                        currentExerciseAnimator.SetTrigger("HandSwing");
                        currentExerciseText.text = LocalizationManager.instance.GetText("I_WALK_ARMS");
                    }
                    else
                    {
                        exerciseObject.SetActive(true);
                        currentExerciseAnimator.SetTrigger("Walk");

                        // canRun chooses between the walk-or-run text and the walk-only text; the
                        // animation is Walk either way.
                        if (MibevikData.Difficulty.canRun)
                        {
                            currentExerciseText.text = LocalizationManager.instance.GetText("I_WALK");
                        }
                        else
                        {
                            currentExerciseText.text = LocalizationManager.instance.GetText("I_WALK_ONLY");
                        }
                    }
                    break;

                case Game.Paddle:
                    
                    exerciseObject.SetActive(true);

                    Debug.Log(MibevikData.Difficulty.bendDifficulty);
                    // At a bendDifficulty of 0.11 or below, for example 0.1, the paddle card shows
                    // the arm-extend animation with the gems text instead of surfing.
                    if (MibevikData.Difficulty.bendDifficulty <= 0.11f)
                    {
                        currentExerciseAnimator.SetTrigger("MenuArmExtend");
                        currentExerciseText.text = LocalizationManager.instance.GetText("I_GEMS");
                    }
                    else
                    {
                        currentExerciseAnimator.SetTrigger("Surf");
                        currentExerciseText.text = LocalizationManager.instance.GetText("I_PADDLE");
                    }
                    break;

                case Game.Climb:
                    
                    exerciseObject.SetActive(true);
                    currentExerciseAnimator.SetTrigger("Climb");
                    currentExerciseText.text = LocalizationManager.instance.GetText("I_CLIMB");
                    break;

                case Game.Stairs:
                    
                    exerciseObject.SetActive(true);
                    // Stairs reuses the Walk animation with its own text.
                    currentExerciseAnimator.SetTrigger("Walk");
                    currentExerciseText.text = LocalizationManager.instance.GetText("I_STAIRS");
                    break;

                case Game.Jump:
                    
                    exerciseObject.SetActive(true);
                    currentExerciseAnimator.SetTrigger("Jump");
                    currentExerciseText.text = LocalizationManager.instance.GetText("I_JUMP");
                    break;
            }
        }

        /// <summary>
        /// These wrappers give Notify a parameterless callback for each mode. HandPedal has no case
        /// in OpenExerciseForMode, so it runs the default branch and gets HandSwing or Walk.
        /// </summary>
        public void OpenExerciseSquat()
        {
            StartCoroutine(OpenExerciseForMode(Game.Squat));
        }

        public void OpenExerciseWalk()
        {
            StartCoroutine(OpenExerciseForMode(Game.Walk));
        }

		public void OpenExerciseSurf()
		{
			StartCoroutine(OpenExerciseForMode(Game.Paddle));
		}

		public void OpenExerciseHandPedal()
		{
			StartCoroutine(OpenExerciseForMode(Game.HandPedal));
		}

		public void OpenExerciseStars()
		{
			StartCoroutine(OpenExerciseForStars());
		}

        public void CloseExercise()
        {
            StartCoroutine(CloseExerciseFlash());
        }

		/// <summary>
		/// Hides the coach, resets the scale and picks the trigger, then lights the glow. It waits
		/// the glow's appear time with WaitForSecondsRealtime, which ignores Time.timeScale, and
		/// only then shows the exercise.
		/// </summary>
		private IEnumerator OpenExerciseForMode(Game gamemode)
        {
            coachObject.SetActive(false);
			exerciseObject.transform.localScale = Vector3.one;
			// This HandRaise value is always replaced, because the switch has a default branch;
			// only OpenExerciseForStars plays HandRaise.
			string trigger = "HandRaise";

			switch (gamemode)
			{
				case Game.Squat:
					trigger = "Squat";
					break;
                case Game.Walk:
                default:
                    if (MibevikData.Instance.program == Program.Sit || MibevikData.Instance.program == Program.Stand)
                    {
                        trigger = "HandSwing";
                    }
                    else
                    {
                        trigger = "Walk";
                    }
                    break;
                case Game.Paddle:
					trigger = "Surf";
					break;
			}

            uiGlowFlash.gameObject.SetActive(true);

			yield return new WaitForSecondsRealtime(uiGlowFlash.glowAppearTime);

            exerciseObject.SetActive(true);
			// Drives the animator of the layout chosen by OnEnable.
			currentExerciseAnimator.SetTrigger(trigger);
		}

		private IEnumerator OpenExerciseForStars()
		{
            exerciseObject.transform.localScale = Vector3.one;

            uiGlowFlash.gameObject.SetActive(true);

			yield return new WaitForSecondsRealtime(uiGlowFlash.glowAppearTime);
			exerciseObject.SetActive(true);
            currentExerciseAnimator.SetTrigger("HandRaise");
		}

        /// <summary>
        /// The close coroutines hide their object at the glow peak and leave UIGlowFlash to fade
        /// out and deactivate itself.
        /// </summary>
        private IEnumerator CloseExerciseFlash()
        {
            uiGlowFlash.gameObject.SetActive(true);

			yield return new WaitForSecondsRealtime(uiGlowFlash.glowAppearTime);

			exerciseObject.SetActive(false);
        }

        /// <summary>
        /// coachAction runs only after the coach object is active, so its animation plays on a
        /// visible coach.
        /// </summary>
        private IEnumerator OpenCoachAction(System.Action coachAction)
        {
            uiGlowFlash.gameObject.SetActive(true);

			yield return new WaitForSecondsRealtime(uiGlowFlash.glowAppearTime);

            coachObject.SetActive(true);
            coachAction?.Invoke();
        }

        private IEnumerator CloseCoachFlash()
        {
            uiGlowFlash.gameObject.SetActive(true);

			yield return new WaitForSecondsRealtime(uiGlowFlash.glowAppearTime);

            coachObject.SetActive(false);
        }

        /// <summary>
        /// The first call for a mode marks it shown, stops running flashes and hides the coach.
        /// Because it shares exerciseShown, a later ShowExerciseForMode for that mode returns
        /// early. Repeat calls, and calls made before Start, do nothing.
        /// </summary>
        public void ShowExerciseForGamemode(Game gamemode)
        {
            if (exerciseShown != null && !exerciseShown[(int)gamemode])
            {
                exerciseShown[(int)gamemode] = true;
            }
            else
            {
                return;
            }

            StopAllCoroutines();
            coachObject.SetActive(false);
        }

        /// <summary>
        /// Searches the scene only when nothing is assigned, so a reference set in the Inspector is
        /// kept.
        /// </summary>
        private void GetRobotController()
        {
            if (!coachRobotController)
            {
                coachRobotController = FindObjectOfType<RobotController>();
            }
        }
    }
}
