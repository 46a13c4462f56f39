/*
 * Shows a campaign quest card whose three goal rows appear one by one. OnEnable fills in texts and
 * icons for the current quest type, hides the rows and records the enable time. Update then
 * activates row i and its sparkle effect once i × partAppearDelay seconds of unscaled time have
 * passed, unless the quest type cleared that row's flag in enableParts. When glow and sparkle
 * objects are not assigned, they are taken from the shared canvas particles.
 */
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class UICampaign : MonoBehaviour
    {
        public TextMeshProUGUI campaignText;

        public TextMeshProUGUI questDescriptionText;

        public UnityEngine.UI.Text target1Text;
        public UnityEngine.UI.Text target2Text;
        public UnityEngine.UI.Text target3Text;
        public TextMeshProUGUI mission1Text;
        public TextMeshProUGUI mission2Text;
        public TextMeshProUGUI mission3Text;

        public UnityEngine.UI.Image target1Sprite;
        public UnityEngine.UI.Image target2Sprite;
        public UnityEngine.UI.Image target3Sprite;

        public GameObject questPart1;
        public GameObject questPart2;
        public GameObject questPart3;

        public GameObject glowPart1;
        public GameObject[] sparkParticleObjects;

        public Sprite starSprite;
        public Sprite meterSprite;
        public Sprite timeSprite;
        public Sprite obstacleSprite;
        public Sprite heartSprite;
        public Sprite runSprite;

        public float partAppearDelay = 0.4f;

        /// <summary>
        /// Must be set before the panel is enabled; when it is null, SetQuestInfo only logs and the
        /// rows keep their previous texts.
        /// </summary>
        public Quest currentQuest;

        float enableTime;
        /// <summary>
        /// One flag per goal row, reset to all true on every enable before SetQuestInfo, so only
        /// the current quest's flags apply.
        /// </summary>
        bool[] enableParts;

        public static int metersTarget = 340;
        public static int starsTarget = 200;


        private void OnEnable()
        {
            // Falls back to UIController's canvas particles when either the glow or the sparkle
            // array is missing, replacing both together.
            if(glowPart1 == null || sparkParticleObjects == null || sparkParticleObjects.Length == 0)
            {
                this.glowPart1 = UIController.instance.canvasParticles?.questGlow;
                this.sparkParticleObjects = UIController.instance.canvasParticles.questSparkles;
            }

            if (enableParts == null || enableParts.Length != 3)
                enableParts = new bool[] { true, true, true };
            else
                enableParts[0] = enableParts[1] = enableParts[2] = true;

            if (campaignText)
                campaignText.text = LocalizationManager.instance.GetText("UI_CAMPAIGN");

            // Must run after enableParts is reset, because the run-in-seconds quest clears the
            // flags here.
            SetQuestInfo();

            // The rows are hidden and the timing restarted only when all three row objects are
            // assigned.
            if (questPart1 && questPart2 && questPart3)
            {
                questPart1.SetActive(false);
                questPart2.SetActive(false);
                questPart3.SetActive(false);


                // Unscaled time lets the reveal still play while the game's time scale is slowed
                // or zero.
                enableTime = Time.unscaledTime;


                if (glowPart1)
                    glowPart1.SetActive(false);


                if (glowPart1)
                    glowPart1.SetActive(true);

                foreach (GameObject sparkle in sparkParticleObjects)
                    sparkle.SetActive(false);

                UIController.instance.SetBackgroundActive(true);
            }
        }

        private void OnDisable()
        {
            // Hides the glow and all sparkles when the panel closes so they do not linger.
            if (glowPart1)
                glowPart1.SetActive(false);

            foreach (GameObject sparkle in sparkParticleObjects)
                sparkle.SetActive(false);
        }

        void Update()
        {
            // Row 1 appears after partAppearDelay, row 2 after twice that and row 3 after three
            // times that: 0.4, 0.8 and 1.2 s with the default. Each check reapplies its state
            // every frame after its threshold, so later changes to enableParts still take effect.
            if (Time.unscaledTime > enableTime + partAppearDelay * 1)
            {
                if (enableParts[0])
                {
                    questPart1.SetActive(true);
                    // Sparkle i goes with row i and is skipped when the array is too short or the
                    // entry is null.
                    if (sparkParticleObjects != null && sparkParticleObjects.Length > 0 && sparkParticleObjects[0] != null)
                        sparkParticleObjects[0].SetActive(true);
                }
                else
                {
                    questPart1.SetActive(false);
                    if (sparkParticleObjects != null && sparkParticleObjects.Length > 0 && sparkParticleObjects[0] != null)
                        sparkParticleObjects[0].SetActive(false);
                }
            }

            if (Time.unscaledTime > enableTime + partAppearDelay * 2)
            {
                if (enableParts[1])
                {
                    questPart2.SetActive(true);
                    if (sparkParticleObjects != null && sparkParticleObjects.Length > 1 && sparkParticleObjects[1] != null)
                        sparkParticleObjects[1].SetActive(true);
                }
                else
                {
                    questPart2.SetActive(false);
                    if (sparkParticleObjects != null && sparkParticleObjects.Length > 1 && sparkParticleObjects[1] != null)
                        sparkParticleObjects[1].SetActive(false);
                }
            }

            if (Time.unscaledTime > enableTime + partAppearDelay * 3)
            {
                if (enableParts[2])
                {
                    questPart3.SetActive(true);
                    if (sparkParticleObjects != null && sparkParticleObjects.Length > 2 && sparkParticleObjects[2] != null)
                        sparkParticleObjects[2].SetActive(true);
                }
                else
                {
                    questPart3.SetActive(false);
                    if (sparkParticleObjects != null && sparkParticleObjects.Length > 2 && sparkParticleObjects[2] != null)
                        sparkParticleObjects[2].SetActive(false);
                }
            }
        }

        private void SetQuestInfo()
        {
            if (currentQuest == null)
            {
                Debug.Log("Current quest not set");
                return;
            }

            // An exact type comparison, so a subclass of these quest types matches none of the
            // branches.
            if (currentQuest.GetType() == typeof(QuestMetersStars))
            {
                // The stars and meters targets come from the quest data; the survival target is a
                // fixed "60+".
                target1Text.text = currentQuest.data.starsRequired.ToString() + "+";
                target2Text.text = currentQuest.data.metersRequired.ToString() + "+";
                target3Text.text = "60+";
                mission1Text.text = LocalizationManager.instance.GetText("UI_COLLECT");
                mission2Text.text = LocalizationManager.instance.GetText("UI_TRAVEL");
                mission3Text.text = LocalizationManager.instance.GetText("UI_SURVIVE");

                target1Sprite.sprite = starSprite;
                target2Sprite.sprite = meterSprite;
                target3Sprite.sprite = timeSprite;

                questDescriptionText.text = "";
            }

            else if (currentQuest.GetType() == typeof(QuestSurvivalFirstHit))
            {
                target1Text.text = "50+";
                target2Text.text = "3";
                // The required time to the first hit is cut to whole seconds, so 45.7 shows as
                // "45+".
                target3Text.text = ((int)currentQuest.data.timeToFirstHitRequired).ToString() + "+";
                mission1Text.text = LocalizationManager.instance.GetText("UI_COLLECT");
                mission2Text.text = LocalizationManager.instance.GetText("UI_KEEP");
                mission3Text.text = LocalizationManager.instance.GetText("UI_SURVIVE");

                target1Sprite.sprite = starSprite;
                target2Sprite.sprite = heartSprite;
                target3Sprite.sprite = timeSprite;

                questDescriptionText.text = "";
            }

            else if (currentQuest.GetType() == typeof(QuestObstaclePass))
            {
                target1Text.text = "50+";
                target2Text.text = currentQuest.data.totalObstaclesPassed.ToString() + "+";
                target3Text.text = "60+";
                mission1Text.text = LocalizationManager.instance.GetText("UI_COLLECT");
                mission2Text.text = LocalizationManager.instance.GetText("UI_DODGE");
                mission3Text.text = LocalizationManager.instance.GetText("UI_SURVIVE");

                target1Sprite.sprite = starSprite;
                target2Sprite.sprite = obstacleSprite;
                target3Sprite.sprite = timeSprite;

                questDescriptionText.text = "";
            }
            else if (currentQuest.GetType() == typeof(QuestRunInSeconds))
            {
                // This quest type hides all three goal rows and shows only its quest name as the
                // description.
                enableParts[0] = false;
                enableParts[1] = false;
                enableParts[2] = false;

                questDescriptionText.text = currentQuest.data.questName;
            }
        }
    }
}
