/*
 * Shows a prize-win panel in the layout matching the screen aspect, filled with the prize name,
 * number and the current local date and time, plus a 60 s countdown. EnableWithResult points the
 * Current fields at the chosen orientation's objects and starts the timer. Update advances the
 * timer in unscaled time and hides the panel and the whole object when it runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIScoreCompetitionResult : MonoBehaviour
    {
        public TextMeshProUGUI prizeNamePortrait;
        public TextMeshProUGUI prizeNumberPortrait;
        public TextMeshProUGUI winDateTimePortrait;
        public TextMeshProUGUI prizeNameLandscape;
        public TextMeshProUGUI prizeNumberLandscape;
        public TextMeshProUGUI winDateTimeLandscape;
        public Image timerFillPortrait;
        public Text timerTextPortrait;
        public Image timerFillLandscape;
        public Text timerTextLandscape;
        /// <summary>
        /// EnableWithResult reassigns these to the portrait or landscape counterparts, and Update
        /// touches only these.
        /// </summary>
        public Image timerFillCurrent;
        public Text timerTextCurrent;
        public GameObject winObjectPortrait;
        public GameObject winObjectLandscape;
        public GameObject winObjectCurrent;
        public GameObject timerObjectPortrait;
        public GameObject timerObjectLandscape;

        private readonly float timerDuration = 60f;
        /// <summary>
        /// Fraction of the countdown elapsed, running from 0 to just over 1.
        /// </summary>
        private float timerValue = 0f;

        private bool runTimer = false;

        void Update()
        {
            if (runTimer)
            {
                // Adds this frame's share of 60 unscaled seconds. The seconds shown are 60 - 60 ×
                // timerValue, so 0.25 displays "45".
                timerValue += Time.unscaledDeltaTime / timerDuration;
                timerFillCurrent.fillAmount = timerValue;
                timerTextCurrent.text = (timerDuration - timerDuration * timerValue).ToString("00");
                // Once the fraction passes 1, the panel and this object are hidden and the timer
                // stops.
                if (timerValue > 1f)
                {
                    winObjectCurrent.SetActive(false);
                    this.gameObject.SetActive(false);
                    runTimer = false;
                }
            }
        }

        /// <summary>
        /// Treats a width-over-height ratio above 1 as landscape and a null prizeName as empty. The
        /// timer is reset first, and when win is false nothing else is shown or started.
        /// </summary>
        public void EnableWithResult(bool win, string prizeName, int prizeNumber)
        {
            bool portrait = true;
            if (((float)Screen.width / (float)Screen.height) > 1f)
                portrait = false;

            if (prizeName == null)
                prizeName = "";

            gameObject.SetActive(true);

            runTimer = false;
            timerValue = 0f;

            if (win)
            {
                if (portrait)
                {
                    winObjectLandscape.SetActive(false);

                    winObjectPortrait.SetActive(true);
                    prizeNamePortrait.text = prizeName;
                    prizeNumberPortrait.text = string.Format("#{0}", prizeNumber);
                    // The day and month names come from the current culture.
                    winDateTimePortrait.text = System.DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss");

                    timerObjectPortrait.SetActive(true);
                    runTimer = true;
                    winObjectCurrent = winObjectPortrait;
                    timerFillCurrent = timerFillPortrait;
                    timerTextCurrent = timerTextPortrait;
                }
                else
                {
                    winObjectPortrait.SetActive(false);

                    winObjectLandscape.SetActive(true);
                    prizeNameLandscape.text = prizeName;
                    prizeNumberLandscape.text = string.Format("#{0}", prizeNumber);
                    winDateTimeLandscape.text = System.DateTime.Now.ToString("dddd, dd MMMM yyyy HH:mm:ss");

                    timerObjectLandscape.SetActive(true);
                    runTimer = true;
                    winObjectCurrent = winObjectLandscape;
                    timerFillCurrent = timerFillLandscape;
                    timerTextCurrent = timerTextLandscape;
                }

                // Plays an AudioSource on this same object, if there is one, and only for a win.
                AudioSource source = GetComponent<AudioSource>();
                if (source != null)
                    source.Play();
            }
        }

        /// <summary>
        /// Only activates the object and stops and resets the timer.
        /// </summary>
        public void EnableWithResult(bool win, int scoreToBeat)
        {
            gameObject.SetActive(true);

            runTimer = false;
            timerValue = 0f;
        }

        private IEnumerator ShowPrizeScreen(float delay)
        {
            yield break;
        }
    }
}
