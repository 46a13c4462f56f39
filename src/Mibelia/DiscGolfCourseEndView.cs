/*
 * Fills the disc golf end-of-course screen from the DiscGolfData singleton. It shows total throws
 * and time, plus one score tab per hole sorted by hole number. Tabs are reused from the viewport's
 * existing children and cloned as needed, and the viewport height is resized to fit them.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Mibelia
{
    public class DiscGolfCourseEndView : MonoBehaviour
    {
        public TextMeshProUGUI courseEnd;
        public TextMeshProUGUI courseThrows;
        public TextMeshProUGUI courseTime;
        public Transform resultListViewport;

        private DiscGolfScoreTab[] scoreTabs;
        /// <summary>
        /// Height per tab; used together with a 20-unit margin to size the viewport.
        /// </summary>
        private readonly float resultTabHeight = 120f;

        public void SetCourseResults(int courseId)
        {
            // Checks the flag rather than Instance, so viewing results never creates empty data.
            if (!DiscGolfData.isCreated)
            {
                Debug.Log("No DiscGolfData to set results");
                return;
            }

            courseThrows.text = DiscGolfData.Instance.GetThrowsForCourse(courseId).ToString();
            // Time is shown with one decimal, e.g. 83.47 becomes "83.5".
            courseTime.text = DiscGolfData.Instance.GetTimeForCourse(courseId).ToString("0.0");
        }

        public void SetTrackResults(int courseId)
        {
            if (!DiscGolfData.isCreated)
            {
                Debug.Log("No DiscGolfData to set results");
                return;
            }
            List<HoleResult> results = DiscGolfData.Instance.GetHoleResultsForCourse(courseId);

            if (results.Count == 0)
            {
                Debug.Log("No hole results for courseId: " + courseId);
                return;
            }

            // Sorts a copy, because GetHoleResultsForCourse returns a new list.
            results = results.OrderBy(p => p.holeNumber).ToList();

            InitScoreTabs(results.Count);

            for (int i = 0; i < results.Count; i++)
            {
                // Hole numbers are shown one-based: holeNumber 0 displays as 1. Each tab fades in
                // 0.25 s after the previous one, so the third tab starts at 0.5 s.
                scoreTabs[i].SetResult(results[i].holeNumber + 1, results[i].throws, results[i].time, 0.00f);
                scoreTabs[i].FadeIn(0.25f * i);
            }

            Vector2 size = resultListViewport.GetComponent<RectTransform>().sizeDelta;
            // Example: 9 tabs give 9 × 120 + 20 = 1100.
            size.y = scoreTabs.Length * resultTabHeight + 20;
            resultListViewport.GetComponent<RectTransform>().sizeDelta = size;
        }

        private void InitScoreTabs(int amount)
        {
            // The viewport needs at least one child tab, because the first tab is the template for
            // clones.
            DiscGolfScoreTab[] tabs = resultListViewport.GetComponentsInChildren<DiscGolfScoreTab>();
            List<DiscGolfScoreTab> tabsList = new List<DiscGolfScoreTab>(tabs);
            if (tabs.Length < amount)
            {
                int amountOfTabsToCreate = amount - tabs.Length;
                for (int i = 0; i < amountOfTabsToCreate; i++)
                {
                    GameObject tabObject = Instantiate(tabs[0].gameObject, resultListViewport);

                    tabsList.Add(tabObject.GetComponent<DiscGolfScoreTab>());

                }
            }
            // Keeps every existing child tab, so scoreTabs can be longer than amount, and the
            // extra tabs count toward the viewport height.
            scoreTabs = tabsList.ToArray();
        }
    }
}
