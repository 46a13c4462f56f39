/*
 * Drives the disc golf HUD and result screens: throw count, running timer, live distance, penalty
 * and mandatory-miss popups, the per-hole result popup and the course-end view. The popups hide
 * themselves 2 s after being shown.
 */
namespace Mibelia
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using UnityEngine;
    using TMPro;

    public class DiscGolfUI : MonoBehaviour
    {
        public TextMeshProUGUI throwNumber;
        public TextMeshProUGUI timer;
        public TextMeshProUGUI distance;
        public TextMeshProUGUI debug;

        public GameObject trackEndView;
        public GameObject resultPopup;
        public TextMeshProUGUI holeComplete;
        public TextMeshProUGUI throwsEnd;
        public TextMeshProUGUI timeEnd;
        public DiscGolfCourseEndView courseEndView;
        public GameObject penaltyView;
        public GameObject mandoMissView;

        public Animator throwNumberAnimator;
        public Animator resultThrowAnimator;
        public Animator resultTimeAnimator;

        public GameObject tutorialView;

        public GameObject standalonePoseView;

        void Start()
        {
            debug.text = "";
            standalonePoseView.SetActive(false);
        }

        /// <summary>
        /// The bounce trigger fires only when animate is true, so a reset to 0 can be shown
        /// quietly.
        /// </summary>
        public void SetThrowNumber(int number, bool animate = true)
        {
            throwNumber.text = number.ToString();

            if (animate)
            {
                throwNumberAnimator.SetTrigger("Bounce");
            }
        }

        public void SetTimer(float seconds)
        {
            // The invariant culture keeps a dot as the decimal separator, and mspace gives
            // fixed-width digits so the timer does not jitter; for example, 12.34 shows as 12.3.
            string timerStr = seconds.ToString("F1", CultureInfo.InvariantCulture);
            timer.text = "<mspace=0.65em>" + timerStr + "</mspace>";
        }

        public void SetDistance(int distance)
        {
            this.distance.text = "<mspace=0.55em>" + distance.ToString() + " m</mspace>";
        }

        public void SetDebug(string info)
        {
            debug.text = info;
        }

        /// <summary>
        /// Clears the HUD counters and passes the course id to the course-end view for both course
        /// and track results.
        /// </summary>
        public void ShowCourseEnd(int courseId)
        {
            trackEndView.SetActive(false);
            standalonePoseView.SetActive(false);

            throwNumber.text = "";
            distance.text = "";

            courseEndView.gameObject.SetActive(true);
            courseEndView.SetCourseResults(courseId);
            courseEndView.SetTrackResults(courseId);
        }

        public void ShowTrackEnd(int throws, float seconds, int hole)
        {
            // The popup starts tiny with empty fields, and TrackEndNumbers then scales it up and
            // fills it in.
            resultPopup.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

            trackEndView.SetActive(true);
            throwsEnd.text = "";
            timeEnd.text = "";

            holeComplete.text = string.Format("Hole {0} complete", hole.ToString());

            StartCoroutine(TrackEndNumbers(throws, seconds, hole));
        }

        private IEnumerator TrackEndNumbers(int throws, float seconds, int hole)
        {
            float animTime = 0.2f;
            float timer = 0f;
            Vector3 startScale = new Vector3(0.01f, 0.01f, 0.01f);

            while (timer < animTime)
            {
                timer += Time.deltaTime;
                // A factor of timer·5 reaches 1 at 0.2 s, growing from 0.01 to full size; the
                // scale is set to one after the loop in case the last frame overshoots.
                resultPopup.transform.localScale = Vector3.Lerp(startScale, Vector3.one, timer * 5f);
                yield return null;
            }

            resultPopup.transform.localScale = Vector3.one;

            yield return new WaitForSeconds(0.2f);

            throwsEnd.text = throws.ToString();
            resultThrowAnimator.SetTrigger("Bounce");

            yield return new WaitForSeconds(0.5f);

            timeEnd.text = seconds.ToString("0.0");
            resultTimeAnimator.SetTrigger("Bounce");
        }

        public void ShowPenalty()
        {
            penaltyView.SetActive(true);
            // Invoke calls the private method by name after 2 s of scaled time.
            Invoke("ClosePenalty", 2f);
        }

        public void ShowMandoMiss()
        {
            mandoMissView.SetActive(true);
            Invoke("CloseMandoMiss", 2f);
        }

        private void ClosePenalty()
        {
            penaltyView.SetActive(false);
        }

        private void CloseMandoMiss()
        {
            mandoMissView.SetActive(false);
        }
    }
}
