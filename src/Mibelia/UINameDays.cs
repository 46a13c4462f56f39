/*
 * Drives an information panel that scrolls an image leftward and shows today's name days, date,
 * time and notable day. OnEnable resets the scroll and fills the texts from NameDays,
 * LocalizationManager and NotableDays. It then picks which of the two panels to show. With both
 * flags set, the date panel comes first and the name-day panel replaces it after ten real seconds.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UINameDays : MonoBehaviour
    {
        public Image scrollImage;
        public bool showDate = true;
        public bool showNameDay = true;
        [Space] public GameObject nameDays;
        public TextMeshProUGUI celebratesText;
        public TextMeshProUGUI namesText;
        [Space] public GameObject todayTime;
        public TextMeshProUGUI monthText;
        public TextMeshProUGUI dayText;
        public TextMeshProUGUI timeNowText;
        public TextMeshProUGUI notableDayText;
        private float moveSpeed = 50.0f;

        void Update()
        {
            // Moves left at 50 units per second and never wraps; only OnEnable puts it back at x
            // 2000.
            scrollImage.transform.localPosition = new Vector3(
                scrollImage.transform.localPosition.x - (moveSpeed * Time.deltaTime),
                0.0f, 0.0f);
        }

        void OnEnable()
        {
            // Reset position
            scrollImage.transform.localPosition = new Vector3(2000.0f, 0.0f, 0.0f);

            // Set text
            NameDay nameday = NameDays.GetNameDay(System.DateTime.Now.Day, System.DateTime.Now.Month);
            // With no entry for today the method returns here, so the date, time and notable-day
            // texts and the panel switch are all left as they were.
            if (nameday == null)
            {
                celebratesText.text = "Ei nimipäivätietoja";
                namesText.text = "";
                return;
            }
            // One heading is used when there is more than one name, and another for a single name.
            if (nameday.official_names.Length > 1)
            {
                celebratesText.text = "Nimipäiviä viettävät tänään";
            }
            else
            {
                celebratesText.text = "Nimipäivää viettää tänään";
            }
            string names = "";
            // Joins names with commas and no trailing separator, so A, B and C become "A, B, C".
            for (int i = 0; i < nameday.official_names.Length; i++)
            {
                names += nameday.official_names[i];
                if (i < nameday.official_names.Length - 1)
                {
                    names += ", ";
                }
            }
            namesText.text = names;

            // Set current date text
            var now = System.DateTime.Now;
            monthText.text = LocalizationManager.instance.GetWeekdayText(now.DayOfWeek.ToString());
            // With language id 1, the day comes first and a suffix is added to the month text,
            // giving "6. Xta" for month text X; other ids give "X 6".
            if (LocalizationManager.instance.currentLanguageID == 1) {
                dayText.text = string.Format("{0}. {1}ta", now.Day, LocalizationManager.instance.GetMonthText(now.Month));
            } else {
                dayText.text = string.Format("{0} {1}", LocalizationManager.instance.GetMonthText(now.Month), now.Day);
            }
            // Pads hours and minutes to two digits, so 9:05 shows as 09:05.
            timeNowText.text = string.Format("{0}:{1}", now.Hour.ToString("00"), now.Minute.ToString("00"));

            if (NotableDays.instance != null && LocalizationManager.instance.currentLanguageID == 1) {
                notableDayText.text = NotableDays.instance.GetNotableDay();
            } else {
                notableDayText.text = "";
            }

            // Switch between name days and date
            if (showDate && showNameDay)
            {
                nameDays.SetActive(false);
                todayTime.SetActive(true);
                StartCoroutine(ShowNameDaysDelayed(10.0f));
            }
            else if (showNameDay)
            {
                nameDays.SetActive(true);
                todayTime.SetActive(false);
            }
            else
            {
                nameDays.SetActive(false);
                todayTime.SetActive(true);
            }
        }

        IEnumerator ShowNameDaysDelayed(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);

            nameDays.SetActive(true);
            todayTime.SetActive(false);
        }
    }
}
