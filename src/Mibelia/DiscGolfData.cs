/*
 * Keeps disc golf throws and per-hole results for the whole session in a lazily created singleton.
 * It answers per-course queries by linearly filtering the hole results on courseNumber. An unknown
 * course yields 0 throws, 0 time or an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class DiscGolfData
    {
        public static DiscGolfData Instance
        {
            get
            {
                // The first access creates the instance and raises isCreated. Other code checks
                // isCreated to learn whether data exists without creating it.
                if (instance == null)
                {
                    instance = new DiscGolfData();
                    isCreated = true;
                }
                return instance;
            }
            // Empty setter; the instance is only assigned in the getter.
            private set
            {
            }
        }
        /// <summary>
        /// Stays true for the rest of the session once set, since nothing resets it.
        /// </summary>
        public static bool isCreated = false;

        private static DiscGolfData instance;

        List<ThrowData> allThrows;
        /// <summary>
        /// Results from every course share this list; queries separate them by courseNumber.
        /// </summary>
        List<HoleResult> holeResults;

        private DiscGolfData()
        {
            allThrows = new List<ThrowData>();
            holeResults = new List<HoleResult>();
        }

        public void AddThrow(ThrowData throwData)
        {
            allThrows.Add(throwData);
        }

        public void AddHoleResult(HoleResult result)
        {
            // Duplicates are not checked, so adding the same hole twice counts it twice in the
            // totals.
            holeResults.Add(result);
        }

        public int GetThrowsForCourse(int courseId)
        {
            int throws = 0;
            for (int i = 0; i < holeResults.Count; i++)
            {
                if (holeResults[i].courseNumber == courseId)
                {
                    throws += holeResults[i].throws;
                }
            }

            return throws;
        }

        public float GetTimeForCourse(int courseId)
        {
            float time = 0.0f;
            for (int i = 0; i < holeResults.Count; i++)
            {
                if (holeResults[i].courseNumber == courseId)
                {
                    time += holeResults[i].time;
                }
            }

            return time;
        }

        public List<HoleResult> GetHoleResultsForCourse(int courseId)
        {
            // Returns a new list, so reordering it leaves the stored order unchanged.
            List<HoleResult> results = new List<HoleResult>();
            for (int i = 0; i < holeResults.Count; i++)
            {
                if (holeResults[i].courseNumber == courseId)
                {
                    results.Add(holeResults[i]);
                }
            }

            return results;
        }
    }
}
