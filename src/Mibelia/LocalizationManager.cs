using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Persistent singleton giving the game's texts in the current language. Texts come from the
    /// Resources text asset "Localization": a JSON object of language name -> (key -> text). A
    /// language, or a key, that has no text there falls back to English, then to the key itself.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        public static LocalizationManager instance;

        /// <summary>
        /// Index of the current language in languages: 0 English, 1 Finnish, 3 Hebrew, 4 Spanish,
        /// 5 Russian (the ids UIOptions and UILanguageSelect store). Id 2 is unused.
        /// </summary>
        public int currentLanguageID;

        private static readonly string[] languages = { "ENGLISH", "FINNISH", null, "HEBREW", "SPANISH", "RUSSIAN" };
        private Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();
        private readonly HashSet<string> reportedMissing = new HashSet<string>();

        void Awake()
        {
            // Only the first instance survives scene loads; later copies destroy themselves.
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }

            TextAsset asset = Resources.Load<TextAsset>("Localization");
            if (asset != null)
                texts = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(asset.text);
            else
                Debug.LogError("Localization texts not found in Resources.");

            // A language picked in UIOptions or UILanguageSelect is stored as its id; JSONHandler
            // then leaves the config language out, so the stored one is applied here. Unknown ids
            // (2 included) mean English, as in those pickers.
            int stored = PlayerPrefs.GetInt("MibevikLanguage", -1);
            currentLanguageID = stored >= 0 && stored < languages.Length && languages[stored] != null ? stored : 0;
        }

        /// <summary>
        /// Switches language by name, in any case ("FINNISH", or "Finnish" from the config). An
        /// unknown name gives English. The choice is not stored; the pickers store it themselves.
        /// </summary>
        public void ChangeLang(string language)
        {
            int id = language == null ? -1 : System.Array.IndexOf(languages, language.Trim().ToUpperInvariant());
            if (id < 0)
            {
                Debug.LogWarning("Unknown language '" + language + "', using English.");
                id = 0;
            }
            currentLanguageID = id;
        }

        /// <summary>
        /// The current language's name, e.g. "ENGLISH".
        /// </summary>
        public string CurrentLanguage()
        {
            return languages[currentLanguageID];
        }

        /// <summary>
        /// The text for key in the current language (see GetTextForLanguage for fallbacks).
        /// </summary>
        public string GetText(string key)
        {
            return GetTextForLanguage(key, currentLanguageID);
        }

        /// <summary>
        /// The text for key in the language with the given id, else the English text, else the key
        /// itself (a missing key is logged once).
        /// </summary>
        public string GetTextForLanguage(string key, int languageID)
        {
            if (key == null)
                return "";
            if (TryGet(LanguageName(languageID), key, out string text) || TryGet("ENGLISH", key, out text))
                return text;
            if (reportedMissing.Add(key))
                Debug.LogWarning("No localized text for key '" + key + "'.");
            return key;
        }

        /// <summary>
        /// A random text among the keys made of prefix and a number (e.g. DODGE1...DODGE5).
        /// </summary>
        public string GetRandomText(string prefix)
        {
            List<string> options = RandomOptions(CurrentLanguage(), prefix);
            if (options.Count == 0)
                options = RandomOptions("ENGLISH", prefix);
            return options.Count > 0 ? options[Random.Range(0, options.Count)] : prefix;
        }

        /// <summary>
        /// Month name for 1-12 (key MONTH_1...MONTH_12).
        /// </summary>
        public string GetMonthText(int month)
        {
            return GetText("MONTH_" + month);
        }

        /// <summary>
        /// Weekday name for a DayOfWeek name such as "Monday" (key WEEKDAY_MONDAY).
        /// </summary>
        public string GetWeekdayText(string day)
        {
            return GetText("WEEKDAY_" + day?.ToUpperInvariant());
        }

        /// <summary>
        /// The clip Resources/Voice/LANGUAGE/key for the current language, else English, else null.
        /// </summary>
        public AudioClip GetLocalizedClip(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            AudioClip clip = Resources.Load<AudioClip>("Voice/" + CurrentLanguage() + "/" + key);
            if (clip == null && currentLanguageID != 0)
                clip = Resources.Load<AudioClip>("Voice/ENGLISH/" + key);
            return clip;
        }

        private static string LanguageName(int languageID)
        {
            return languageID >= 0 && languageID < languages.Length ? languages[languageID] : null;
        }

        private bool TryGet(string language, string key, out string text)
        {
            text = null;
            return language != null && texts.TryGetValue(language, out var table) && table.TryGetValue(key, out text);
        }

        private List<string> RandomOptions(string language, string prefix)
        {
            var options = new List<string>();
            if (prefix == null || !texts.TryGetValue(language, out var table))
                return options;
            foreach (var pair in table)
            {
                if (pair.Key.Length > prefix.Length && pair.Key.StartsWith(prefix, System.StringComparison.Ordinal)
                    && int.TryParse(pair.Key.Substring(prefix.Length), out _))
                    options.Add(pair.Value);
            }
            return options;
        }
    }
}
