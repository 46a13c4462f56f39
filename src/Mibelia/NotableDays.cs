/*
 * Builds an in-memory table of notable days from two RSS text files in Resources and returns the
 * names listed for a date. Start keeps the first instance as the static one and loads the data;
 * any later copy removes only its own component. Each item's publication date becomes a
 * culture-invariant short date string used as the key, so lookups match on the calendar day alone.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using UnityEngine;

namespace Mibelia
{
    public class NotableDays : MonoBehaviour
    {
        public static NotableDays instance = null;
        NameValueCollection notableDays;

        void Start()
        {
            if (instance == null)
            {
                instance = this;
                LoadDayData();
            }
            else Destroy(this);
        }

        public void LoadDayData()
        {
            notableDays = new NameValueCollection();

            string format = "ddd, dd MMM yyyy HH:mm:ss zzz";

            string fetchedData = ((TextAsset)Resources.Load("DataFiles/Hyvatieto")).text;
            Rss fetchedRss = new Rss(fetchedData);

            foreach (Rss.items singleItem in fetchedRss.rowNews.item)
            {
                string dayName = singleItem.title;
                // The pattern must match pubDate exactly; a mismatch throws FormatException and
                // stops the load. The DateTime property keeps the clock time written in the string
                // and drops its offset.
                DateTime pubDate = DateTimeOffset.ParseExact(singleItem.pubDate, format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None).DateTime;

                // NameValueCollection.Add keeps every value under a repeated key, and its indexer
                // returns them joined by commas, so two titles on the same date come back as one
                // string.
                notableDays.Add(pubDate.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo), RemoveEmoji(dayName));
            }

            fetchedData = ((TextAsset)Resources.Load("DataFiles/Pyhat")).text;
            fetchedRss = new Rss(fetchedData);

            foreach (Rss.items singleItem in fetchedRss.rowNews.item)
            {
                string dayName = singleItem.title;
                DateTime pubDate = DateTimeOffset.ParseExact(singleItem.pubDate, format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None).DateTime;

                notableDays.Add(pubDate.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo), RemoveEmoji(dayName));
            }
        }

        /// <summary>
        /// Returns the string of notable days on current date, assuming it was fetched at the start of the game. Used in the Start() method of the day text readout.
        /// </summary>
        /// <returns></returns>
        public string GetNotableDay()
        {
            if (notableDays == null) return "";

            string notableDaysString = notableDays[DateTime.Now.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo)];
            if (notableDaysString == null) return "";
            // Inserts a space after each comma, so joined titles "A,B" read "A, B"; commas inside
            // a single title get a space too.
            notableDaysString = notableDaysString.Replace(",", ", ");
            return notableDaysString;
        }

        public string GetNotableForDay(DateTime day)
        {
            if (notableDays == null) return "";

            string notableDaysString = notableDays[day.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo)];
            if (notableDaysString == null) return "";
            notableDaysString = notableDaysString.Replace(",", ", ");
            return notableDaysString;
        }

        private string RemoveEmoji(string str)
        {
            if (str == null) return null;
            // Removes every UTF-16 surrogate pair, meaning each character outside the Basic
            // Multilingual Plane, which covers most emoji; lone surrogates are left in place.
            Regex surrogatesPair = new Regex(@"[\uD800-\uDBFF][\uDC00-\uDFFF]");
            str = surrogatesPair.Replace(str, "");
            return str;
        }
    }
}
