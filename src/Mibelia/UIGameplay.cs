/*
 * Selects a portrait or landscape set of gem and action counters from the screen's aspect ratio
 * and caches that set in the current* fields, which every later counter update writes to. Gem
 * totals can be shown after a delay through a coroutine. Distance is shown in metres with text,
 * icon and particle effects. Round announcements are displayed for three seconds. Game mode
 * changes are passed on to the tempo meter and the coach. The walk counters are switched off in
 * both layout branches.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

namespace Mibelia
{
    /// <summary>
    /// Main UI management for gameplay scene. Controls UI elements, currency clearing, warning effects etc.
    /// </summary>
    public class UIGameplay : MonoBehaviour
    {
        /// <summary>
        /// Seconds to wait before a non-zero gem total appears. Zero or a negative value makes
        /// every update immediate.
        /// </summary>
        public float gemUpdateDelay = 0.5f;

        // Particle effect cameras for UI
        private ParticleEmitter gemsParticleEffect;
        private ParticleEmitter actionsParticleEffect;

        // Generic UI elements that are on all layouts
        public Slider squatSlider;
        public Image squatImage;
        public Image warningImage;
        public Image boostLines;
        public Image boostSuperLines;
        public Image HitFlash;
        public Image transitionFlash;

        public UIWarningCards warningCards;

        public UICoach uiCoach;
        public UITempoMeter uiTempoMeter;
        public UIMoveInstructions moveInstructions;

        [Header("Portrait UI counters")]
        public GameObject portraitCounters;

        // Portrait layout gem and action UI elements
        public TextMeshProUGUI gemsText;
        public UITextEffect gemsTextEffect;
        public UIAnimatorEffect gemsIconEffect;

        public TextMeshProUGUI actionText;
        public UITextEffect actionTextEffect;
        public UIIconFlashEffect actionIconBounceEffect;

        [Header("Landscape UI counters")]
        public GameObject landscapeCounters;

        // Landscape layout gem and action UI elements
        public TextMeshProUGUI landscapeGemsText;
        public UITextEffect landscapeGemsTextEffect;
        public UIAnimatorEffect landscapeGemsIconEffect;

        public TextMeshProUGUI landscapeActionText;
        public UITextEffect landscapeActionTextEffect;
        public UIIconFlashEffect landscapeActionIconBounceEffect;

        [Header("Walk UI counters")]
        public GameObject walkCounters;

        // Walk layout gem and action counter UI elements
        public TextMeshProUGUI walkGemsText;
        public UITextEffect walkGemsTextEffect;
        public UIAnimatorEffect walkGemsIconEffect;

        public TextMeshProUGUI walkActionText;
        public UITextEffect walkActionTextEffect;
        public UIIconFlashEffect walkActionIconBounceEffect;

        [Header("Gamemode image and sprites")]
        public Sprite squatSprite;
        public Sprite walkSprite;
        public Sprite paddleSprite;
        public Sprite metersSprite;

        // Round announcement text
        public TextMeshProUGUI roundsText;

        [Header("Canvas particles")]
        // Particle for achievements
        public GameObject glowAchievement;
        public GameObject glowQuest;
        public GameObject glowQuestReward;

        // Private variables for active UI elements that are the same in all layouts
        private TextMeshProUGUI currentGemsText;
        private UITextEffect currentGemsTextEffect;
        private UIAnimatorEffect currentGemsIconEffect;
        private TextMeshProUGUI currentActionText;
        private UITextEffect currentActionTextEffect;
        private UIIconFlashEffect currentActionIconBounceEffect;

        private MinigameLoader minigameLoader;

        // Use this for initialization
        void Start()
        {
            // A width/height ratio above 1 selects landscape: 1920/1080 ≈ 1.78 does. A square or
            // tall screen uses portrait: 1080/1920 ≈ 0.56, and an exact 1.0 also falls here.
            if ((float)Screen.width / (float)Screen.height > 1f)
            {
                portraitCounters.SetActive(false);
                landscapeCounters.SetActive(true);
                walkCounters.SetActive(false);
                currentGemsText = landscapeGemsText;
                currentGemsTextEffect = landscapeGemsTextEffect;
                currentGemsIconEffect = landscapeGemsIconEffect;
                currentActionText = landscapeActionText;
                currentActionTextEffect = landscapeActionTextEffect;
                currentActionIconBounceEffect = landscapeActionIconBounceEffect;
            }
            else
            {
                portraitCounters.SetActive(true);
                landscapeCounters.SetActive(false);
                walkCounters.SetActive(false);
                currentGemsText = gemsText;
                currentGemsTextEffect = gemsTextEffect;
                currentGemsIconEffect = gemsIconEffect;
                currentActionText = actionText;
                currentActionTextEffect = actionTextEffect;
                currentActionIconBounceEffect = actionIconBounceEffect;
            }

            EnableUIElement(currentGemsText.gameObject, true);

            EnableUIElement(warningImage.gameObject, false);
            EnableUIElement(boostLines.gameObject, false);
            EnableUIElement(HitFlash.gameObject, false);
            EnableUIElement(transitionFlash.gameObject, false);

            // Zero takes the immediate branch of UpdateGemsText, so the counter reads "0" with no
            // animation or particles.
            UpdateGemsText(0);
            UpdateSquatSlider(0);
            GetParticleCameras();

            if (roundsText)
            {
                roundsText.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Unity runs OnEnable before Start on the first activation, so these resets find the
        /// current* fields still null and do nothing then. On later re-enables they reset the
        /// chosen layout's counter.
        /// </summary>
        private void OnEnable()
        {
            // If any one glow object is missing, all three are re-read from UIController. The
            // null-conditional leaves them null when canvasParticles is absent.
            if (glowAchievement == null || glowQuest == null || glowQuestReward == null)
            {
                glowAchievement = UIController.instance.canvasParticles?.gameAchievementGlow;
                glowQuest = UIController.instance.canvasParticles?.gameQuestGlow;
                glowQuestReward = UIController.instance.canvasParticles?.gameQuestRewardGlow;
            }

            UpdateGemsText(0);
            UpdateSquatSlider(0);
            GetParticleCameras();
            UIController.instance.SetBackgroundActive(false);

            if (roundsText)
            {
                roundsText.transform.parent.gameObject.SetActive(false);
            }
        }

        private void OnDisable()
        {
        }

        // Get particle emitters from the UI particle cameras
        public void GetParticleCameras()
        {
            // GameObject.Find matches the exact name and returns only active objects. Passing true
            // to GetComponentInChildren also searches inactive children.
            var effect = GameObject.Find("Stars UIParticleCamera");
            if (effect)
            {
                gemsParticleEffect = effect.GetComponentInChildren<ParticleEmitter>(true);
            }
            var effect2 = GameObject.Find("Actions UIParticleCamera");
            if (effect2)
            {
                actionsParticleEffect = effect2.GetComponentInChildren<ParticleEmitter>(true);
            }
        }

        /// <summary>
        /// Null-tolerant toggle, used so a layout with an unassigned element does not throw.
        /// </summary>
        public void EnableUIElement(GameObject uiElement, bool enable)
        {
            if (uiElement)
            {
                uiElement.SetActive(enable);
            }
        }

        public void UpdateSquatSlider(float value)
        {
            if (squatSlider)
            {
                squatSlider.value = value;
            }
        }

        // Update the gems displayed in the UI portrait layout.
        // The actual gem pick-ups have their own animations and particles separately.
        public void UpdateGemsText(int value)
        {
            // A non-zero value with a positive delay is deferred. Each call starts its own
            // coroutine, so several quick calls each write their own value in call order after the
            // same delay. For example, value 5 with a delay of 0.5 shows "5" half a second later,
            // together with the text, icon and particle effects. Zero is written at once with all
            // effects suppressed.
            if (gemUpdateDelay > 0 && value != 0)
            {
                StartCoroutine(UpdateGemsTextDelayed(value));
            }
            else
            {
                if (currentGemsText)
                {
                    currentGemsText.text = value.ToString();
                }
                if (currentGemsTextEffect && value != 0)
                {
                    currentGemsTextEffect.Animate();
                }
                if (currentGemsIconEffect && value != 0)
                {
                    currentGemsIconEffect.Animate();
                }
                if (gemsParticleEffect && value != 0)
                {
                    gemsParticleEffect.EmitParticles(6, 8);
                }
            }
        }

        /// <summary>
        /// A value of 12 shows "12 m". Unlike gems, every call animates and emits particles,
        /// including a value of 0, and there is no delay.
        /// </summary>
        public void UpdateActionText(int value)
        {
            if (currentActionText)
            {
                currentActionText.text = (value).ToString() + " m";
            }
            if (currentActionTextEffect)
            {
                currentActionTextEffect.Animate();
            }
            if (actionsParticleEffect)
            {
                actionsParticleEffect.EmitParticles(6, 8);
            }
        }

        public void UpdateActionText(int value, int max)
        {
        }

        /// <summary>
        /// Resets all three layouts, not only the active one. It writes a bare "0" without the " m"
        /// suffix that UpdateActionText adds, so the format differs until the next update.
        /// </summary>
        public void ClearActionText()
        {
            if (actionText)
            {
                actionText.text = "0";
            }
            if (landscapeActionText)
            {
                landscapeActionText.text = "0";
            }
            if (walkActionText)
            {
                walkActionText.text = "0";
            }
            if (currentActionText)
            {
                currentActionText.text = "0";
            }
        }

        // Change the UI look based on the game mode. Different game modes show different exercises that the player needs to do
        public void SetGamemode(Game gamemode, bool animate = true, bool trackMeters = false)
        {
            // The tempo meter always gets false as its second argument. The animate flag only
            // decides whether the coach shows the exercise.
            if (uiTempoMeter)
            {
                uiTempoMeter.SetGamemode(gamemode, false);
            }

            if (animate && uiCoach)
            {
                uiCoach.ShowExerciseForMode(gamemode);
            }
        }

        // Show an exercise from the coach. Used for Mibevik introduction functionality.
        public void ShowExerciseForGamemode(Game gamemode)
        {
            uiCoach.ShowExerciseForMode(gamemode);
        }

        public void ResetGame()
        {
            roundsText.transform.parent.gameObject.SetActive(false);
        }

        // Animate a message about the current level of the player (like Level 1, 2 or 3)
        public void AnnounceRound(int round)
        {
            if (!roundsText)
            {
                return;
            }

            // The announcement is shown only while MibevikData.Instance.exercises is null.
            // Otherwise the method returns without touching the text.
            if (MibevikData.Instance.exercises != null)
            {
                return;
            }

            // Round 2 produces "Round 2!".
            string text = "Round " + round.ToString() + "!";
            roundsText.text = text;
            StartCoroutine(ShowRoundAnnouncement());
        }

        /// <summary>
        /// Shows the text's parent container and hides it 3 seconds later. If two announcements
        /// overlap, the earlier coroutine hides the container 3 seconds after its own start, which
        /// can cut the later one short.
        /// </summary>
        private IEnumerator ShowRoundAnnouncement()
        {
            roundsText.transform.parent.gameObject.SetActive(true);
            yield return new WaitForSeconds(3f);
            roundsText.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Repeats the immediate branch of UpdateGemsText after the wait. It reads the current*
        /// fields when the wait ends, not when the call was made.
        /// </summary>
        private IEnumerator UpdateGemsTextDelayed(int value)
        {
            yield return new WaitForSeconds(gemUpdateDelay);
            if (currentGemsText)
            {
                currentGemsText.text = value.ToString();
            }
            if (currentGemsTextEffect && value != 0)
            {
                currentGemsTextEffect.Animate();
            }
            if (currentGemsIconEffect && value != 0)
            {
                currentGemsIconEffect.Animate();
            }
            if (gemsParticleEffect && value != 0)
            {
                gemsParticleEffect.EmitParticles(6, 8);
            }
        }
    }
}
