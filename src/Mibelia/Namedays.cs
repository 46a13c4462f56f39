/*
 * Loads the name-day table from the Resources file DataFiles/namedays into a static array using
 * Newtonsoft.Json, and looks up the entry for a given day and month. LoadNameDays must run before
 * GetNameDay, which otherwise returns null.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Mibelia
{
    public static class NameDays
    {
        public static NameDay[] namedays;

        /// <summary>
        /// Scans linearly and returns the first entry whose day and month both match, or null when
        /// none does; the values are compared as given, with no range checks.
        /// </summary>
        public static NameDay GetNameDay(int day, int month)
        {
            if (namedays == null) return null;
            for (int i = 0; i < namedays.Length; i++)
            {
                if (namedays[i].day == day && namedays[i].month == month)
                {
                    return namedays[i];
                }
            }
            return null;
        }

        public static void LoadNameDays()
        {
            string json = ((TextAsset)Resources.Load("DataFiles/namedays")).text;
            namedays = JsonConvert.DeserializeObject<NameDay[]>(json);
        }
    }

    /// <summary>
    /// Represents a single days namedays in Finland.
    /// </summary>
    [System.Serializable]
    public class NameDay
    {
        public int day;

        public int month;

        public string[] official_names;

        public string[] swedish_names;

        public string[] same_names;

        public string[] orthodox_names;

        public string[] unofficial_names;
    }
}
