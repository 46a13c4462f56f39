/*
 * Shows a yes/no question laid out for the screen's orientation and plays localized voice clips.
 * It exposes selectionDone, selection and timedOut, which other code reads to learn the answer.
 * Answering sets the flags and hides the object. The timeout only raises a flag and does not close
 * the prompt.
 */
using UnityEngine;
using TMPro;
using System.Collections;

namespace Mibelia
{
    public class UIHandRaiseQuestion : MonoBehaviour
    {
        public string question = "Pelaatko seisaalteen?";
        /// <summary>
        /// Key passed to PlayLocalizedVoice. A null or empty value skips the clip.
        /// </summary>
        public string clipPath = "Standing";
        public bool playInstructions = true;

        public TextMeshProUGUI questionText;
        public TextMeshProUGUI landscapeQuestionText;
        public GameObject yesButton;
        public GameObject noButton;
        public GameObject landscapeYesButton;
        public GameObject landscapeNoButton;

        public bool selectionDone;
        public bool selection;
        public bool timedOut;

        /// <summary>
        /// Seconds, counted by Update.
        /// </summary>
        private float timeout = 120;
        private float timer = 0;

        private void OnEnable()
        {
            if ((float)Screen.width / (float)Screen.height > 1f)
            {
                questionText.enabled = false;
                landscapeQuestionText.enabled = true;
                yesButton.SetActive(false);
                noButton.SetActive(false);
                landscapeYesButton.SetActive(true);
                landscapeNoButton.SetActive(true);
            }
            else
            {
                questionText.enabled = true;
                landscapeQuestionText.enabled = false;
                landscapeYesButton.SetActive(false);
                landscapeNoButton.SetActive(false);
                yesButton.SetActive(true);
                noButton.SetActive(true);
            }

            // Both texts get the question regardless of which one is visible, so switching layout
            // needs no further update.
            if (questionText)
            {
                questionText.text = question;
            }
            if (landscapeQuestionText)
            {
                landscapeQuestionText.text = question;
            }

            // selection is not reset here and keeps the previous answer, so callers must check
            // selectionDone before reading it.
            selectionDone = false;
            timedOut = false;
            timer = 0f;

            if (playInstructions)
            {
                StartCoroutine(PlayInstructions());
            }
            else
            {
                StartCoroutine(PlayQuestion());
            }
        }

        private void Update()
        {
            // The check runs before the increment, so timedOut becomes true on the first frame
            // after the timer passes 120 seconds. It stays true until the next OnEnable.
            if (timer > timeout)
            {
                timedOut = true;
            }
            timer += Time.deltaTime;
        }

        public void AnswerYes()
        {
            selectionDone = true;
            selection = true;
            // Deactivating the GameObject stops this object's coroutines, so a voice clip still
            // waiting to play is dropped.
            gameObject.SetActive(false);
        }

        public void AnswerNo()
        {
            selectionDone = true;
            selection = false;
            gameObject.SetActive(false);
        }

        private IEnumerator PlayInstructions()
        {
            // The instruction clip plays first, then the question clip follows after a 5 second
            // wait.
            AudioController.instance.PlayLocalizedVoice("QuestionInstructions");
            yield return new WaitForSeconds(5);
            if (clipPath != null && clipPath.Length > 0)
            {
                AudioController.instance.PlayLocalizedVoice(clipPath);
            }
        }

        private IEnumerator PlayQuestion()
        {
            yield return new WaitForSeconds(0.5f);
            if (clipPath != null && clipPath.Length > 0)
            {
                AudioController.instance.PlayLocalizedVoice(clipPath);
            }
        }
    }
}
