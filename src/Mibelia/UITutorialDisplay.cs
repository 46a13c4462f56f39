/*
 * Plays timed on-screen tutorials. Each step sets the caption in centerText, activates one
 * highlighted UI element, points Update's pulsing animation at that element's arrow, waits
 * partDuration seconds of real time, and then hides the element. The landscape or portrait set of
 * elements is chosen by screen aspect ratio when a tutorial starts. The short tutorial covers
 * movement and pose with localized text, while the full one also covers hearts, stats and
 * notifications. Both end by clearing the arrow, hiding the caption and setting tutorialDone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UITutorialDisplay : MonoBehaviour
    {
        /// <summary>
        /// animationSpeed is the sine phase gained per second, giving a pulse period of about 2π /
        /// 5 ≈ 1.26 s; partDuration is the length of each step in seconds.
        /// </summary>
        float animationSpeed = 5;
        float partDuration = 3;

        public TextMeshProUGUI centerText;
        public GameObject landscapeExerciseInstructions;
        public Image landscapeExerciseArrow;
        public GameObject landscapePoseSkeleton;
        public Image landscapePoseArrow;
        public GameObject landscapeHeartsDisplay;
        public Image landscapeHeartsArrow;
        public GameObject landscapeStatsDisplay;
        public Image landscapeStatsArrow;
        public GameObject portraitExerciseInstructions;
        public Image portraitExerciseArrow;
        public GameObject portraitPoseSkeleton;
        public Image portraitPoseArrow;
        public GameObject portraitHeartsDisplay;
        public Image portraitHeartsArrow;
        public GameObject portraitStatsDisplay;
        public Image portraitStatsArrow;
        public GameObject notifications;
        public Image notificationsArrow;

        /// <summary>
        /// A null animateArrow stops the pulsing; growTimer is reset at each step so every new
        /// arrow starts its pulse at scale 1.
        /// </summary>
        Image animateArrow;
        bool arrowAppear = false;
        float growTimer = 0;

        /// <summary>
        /// Set true at the end of either tutorial and never cleared by this class.
        /// </summary>
        public bool tutorialDone = false;

        void OnEnable()
        {
            // Hides the caption and every step element so a tutorial starts from a blank screen.
            centerText.enabled = false;

            landscapeExerciseInstructions.SetActive(false);
            landscapePoseSkeleton.SetActive(false);
            landscapeHeartsDisplay.SetActive(false);
            landscapeStatsDisplay.SetActive(false);

            portraitExerciseInstructions.SetActive(false);
            portraitPoseSkeleton.SetActive(false);
            portraitHeartsDisplay.SetActive(false);
            portraitStatsDisplay.SetActive(false);
            notifications.SetActive(false);
        }

        void Update()
        {
            if (animateArrow != null)
            {
                // The scale swings between 0.5 and 1.5; an arrow that is no longer current keeps
                // whatever scale it last had.
                animateArrow.transform.localScale = Vector3.one + Vector3.one * Mathf.Sin(growTimer) * 0.5f;
                growTimer += Time.deltaTime * animationSpeed;
            }
        }

        public void ShowTutorial()
        {
            StartCoroutine(PlayTutorial());
        }

        public void ShowTutorialShort()
        {
            StartCoroutine(PlayTutorialShort());
        }

        IEnumerator PlayTutorialShort()
        {
            centerText.enabled = true;
            // A ratio above 1 means landscape; a square or taller screen uses the portrait
            // elements.
            float ratio = (float)Screen.width / Screen.height;
            string msgMove = LocalizationManager.instance.GetText("UI_TUTORIAL_MOVE");
            string poseText = LocalizationManager.instance.GetText("UI_TUTORIAL_WAVE");

            if (ratio > 1)
            {
                centerText.text = msgMove;
                landscapeExerciseInstructions.SetActive(true);
                growTimer = 0;
                animateArrow = landscapeExerciseArrow;
                // Real-time waits keep the tutorial advancing even when Time.timeScale is 0.
                yield return new WaitForSecondsRealtime(partDuration);
                landscapeExerciseInstructions.SetActive(false);
                centerText.text = poseText;
                landscapePoseSkeleton.SetActive(true);
                growTimer = 0;
                animateArrow = landscapePoseArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                landscapePoseSkeleton.SetActive(false);
            }
            else
            {
                centerText.text = msgMove;
                portraitExerciseInstructions.SetActive(true);
                growTimer = 0;
                animateArrow = portraitExerciseArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                portraitExerciseInstructions.SetActive(false);
                centerText.text = poseText;
                portraitPoseSkeleton.SetActive(true);
                growTimer = 0;
                animateArrow = portraitPoseArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                portraitPoseSkeleton.SetActive(false);
            }
            // Clearing the arrow stops Update from rescaling it before the finish is reported
            // through tutorialDone.
            animateArrow = null;
            centerText.enabled = false;
            tutorialDone = true;
        }

        /// <summary>
        /// Five steps of partDuration each, about 15 s in total, against 6 s for the short version.
        /// </summary>
        IEnumerator PlayTutorial()
        {
            centerText.enabled = true;
            float ratio = (float)Screen.width / Screen.height;
            // These fixed captions are used only in landscape; the portrait branch sets longer
            // inline captions instead.
            string msgDoExercise = "Move to perform";
            string msgMePose = "Your pose. Wave to yourself!";
            string msgHearts = "Your hearts. Game ends when you run out";
            string msgStats = "Collected stars and moved meters";
            string msgNotify = "Game notifications";

            if (ratio > 1)
            {
                centerText.text = msgDoExercise;
                landscapeExerciseInstructions.SetActive(true);
                growTimer = 0;
                animateArrow = landscapeExerciseArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                landscapeExerciseInstructions.SetActive(false);
                centerText.text = msgMePose;
                landscapePoseSkeleton.SetActive(true);
                growTimer = 0;
                animateArrow = landscapePoseArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                landscapePoseSkeleton.SetActive(false);
                centerText.text = msgHearts;
                landscapeHeartsDisplay.SetActive(true);
                growTimer = 0;
                animateArrow = landscapeHeartsArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                landscapeHeartsDisplay.SetActive(false);
                centerText.text = msgStats;
                landscapeStatsDisplay.SetActive(true);
                growTimer = 0;
                animateArrow = landscapeStatsArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                landscapeStatsDisplay.SetActive(false);
            }
            else
            {
                centerText.text = "Exercise instructions show which move you need to perform";
                portraitExerciseInstructions.SetActive(true);
                growTimer = 0;
                animateArrow = portraitExerciseArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                portraitExerciseInstructions.SetActive(false);
                centerText.text = "Pose window shows how the AI sees you";
                portraitPoseSkeleton.SetActive(true);
                growTimer = 0;
                animateArrow = portraitPoseArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                portraitPoseSkeleton.SetActive(false);
                centerText.text = "Hearts display shows how many hearts you have. You start with 3 and game ends when you run out";
                portraitHeartsDisplay.SetActive(true);
                growTimer = 0;
                animateArrow = portraitHeartsArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                portraitHeartsDisplay.SetActive(false);
                centerText.text = "Stars display shows collected stars. Meters display shows travelled meters";
                portraitStatsDisplay.SetActive(true);
                growTimer = 0;
                animateArrow = portraitStatsArrow;
                yield return new WaitForSecondsRealtime(partDuration);
                portraitStatsDisplay.SetActive(false);
            }

            // The notification step is shared by both layouts, since there is a single
            // notifications element.
            centerText.text = msgNotify;
            notifications.SetActive(true);
            growTimer = 0;
            animateArrow = notificationsArrow;
            // Shows a sample notification through the UI controller while its area is highlighted.
            UIController.instance.Notify("Hello player!", 4, false);
            yield return new WaitForSecondsRealtime(partDuration);
            notifications.SetActive(false);
            animateArrow = null;

            centerText.enabled = false;
            tutorialDone = true;
        }
    }
}
