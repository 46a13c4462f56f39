/*
 * Holds the process-wide session data for the game: the current player, location, license and
 * language values, display switches, the difficulty table and the exercise results of a posture
 * run. MibevikData is a lazily created singleton. Many members are static and are used directly on
 * the class, while the rest live on Instance, so both forms are shared across the game.
 * JSONHandler fills the location, program and language from the loaded files, and
 * ScorePlayDataComparer supplies a highest-score-first order for PlayData lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using Mibelia;

namespace Mibelia
{
    /// <summary>
    /// A custom Comparer class wrapper used to sort play data entries by score.
    /// </summary>
    internal class ScorePlayDataComparer : IComparer<PlayData>
    {
        /// <summary>
        /// Sorts by score, highest first: 120 against 80 returns -1, so 120 comes first, and equal
        /// scores return 0. Both arguments must be non-null.
        /// </summary>
        public int Compare(PlayData x, PlayData y)
        {
            if (x.score == y.score) return 0;
            if (x.score > y.score) return -1;
            return 1;
        }
    }

    public sealed class MibevikData
    {
        public static string readyPlayerMeUrl;
        public const string guestId = "000000000000";
        /// <summary>
        /// The private constructor leaves Instance as the only way to get an object.
        /// </summary>
        private MibevikData() { }

        private static MibevikData instance = null;

        public static MibevikData Instance
        {
            get
            {
                // Creates the object on first access; every later call returns that same object.
                if (instance == null) instance = new MibevikData();

                return instance;
            }
        }

        public static string playerId = "";
        public static string playerName = "";
        public static string authToken = "";
        public static Texture2D playerImage = null;
        public static string anonymousAvatar = "";
        //Allow multiple anonymous players with same avatar?
        //If there are more comming than there are avatars, some repeating might occur anyhow
        public static bool avatarDuplicatesAllowed = true;
        public string latestPlayerName = "";

        public int latestMeters = 0;
        public int latestStars = 0;
        public float latestSeconds = 0.0f;
        public int latestScore = 0;
        public float latestUITutorialTime = 0.0f;

        public bool playerCanWinPrize = false;

        public static int characterId = 0;
        /// <summary>
        /// These defaults hold until JSONHandler overwrites them. LoadJson copies the config's
        /// network values here unless onlineLocationSet is true, and LoadInputJson sets locationId
        /// from the input file.
        /// </summary>
        public static string scoreLocation = "MibevikOffice";
        public static int locationId = 2;
        public static string leaderboardId = "";
        public static string locationName = "";
        public bool onlineLocationSet = false;
        public bool kinectSensor = true;
        public bool showScores = true;
        public bool showQrCode = true;
        public bool forceWalk = false;
        public String programString = "";
        public bool showQrReader = false;
        public bool qrReaderAfterGame = false;
        public bool logPoses = false;
        public bool elderHardMode = false;
        public bool verticalSelection = false;
        public bool managePickupSide = false;
        public bool trainLeftSide = false;
        public bool trainingMode = false;
        public static int totemId = 0;
        public static string totemName = "";
        //0English, 1Swedish, 3Finnish
        public static int language = 0;
        public static string expiresOn = "";
        public static int licenseSubscriptions = 0;
        public static int licenseSubscriptionLimit = 0;
        public ExerciseCustom[] exercises;

        //Contains sets and durations
        public KeyValuePair<string, ExerciseCustom[]> exercisesKvp;

        public int painBefore = -1;
        public int painAfter = -1;

        public List<ExerciseResult> exerciseResults;
        public bool askPainBefore = false;
        public bool askPainAfter = false;

        public float posenetSmoothFactor;
        public bool monthlyScores = false;

        #region DifficultyLevels
        public List<DifficultyData> DifficultyLevels;
        public int currentDifficultyLevel;
        /// <summary>
        /// Indexes the list by currentDifficultyLevel on every read. DifficultyLevels must already
        /// be loaded by LoadDifficultyLevels, and the index must be between 0 and Count - 1,
        /// otherwise the access throws.
        /// </summary>
        public static DifficultyData Difficulty { get { return Instance.DifficultyLevels[Instance.currentDifficultyLevel]; } }

        #endregion

        public Program program = Program.Casual;

        /// <summary>
        /// As const values these switches cannot change at run time, so code that branches on them
        /// always takes the same path.
        /// </summary>
        public const bool MIBEVIKELDER = false;
        public const bool MIBEVIKCASUAL = true;
        public const bool MIBEVIKONLINE = false;
        public const bool MIBEVIKNOLICENSE = false;

        //Pro mode behavior
        private bool proMode;
        public bool ProMode { get { return false; } }

        public void SetMode(bool promode)
        {
            proMode = promode;
        }

        /// <summary>
        /// Clears the stored exercise results.
        /// </summary>
        public void ClearResults()
        {
            // Makes sure the list exists and is empty, so that AddResult calls start a fresh run.
            if (exerciseResults == null) exerciseResults = new List<ExerciseResult>();
            else
                exerciseResults.Clear();
        }

        /// <summary>
        /// Adds an exercise result to posture run.
        /// </summary>
        /// <param name="exerciseName"></param>
        /// <param name="result"></param>
        public void AddResult(string exerciseName, float result)
        {
            // Creates the list on first use, so results can be added without calling ClearResults
            // first.
            if (exerciseResults == null) exerciseResults = new List<ExerciseResult>();

            exerciseResults.Add(new ExerciseResult(exerciseName, result));
        }

        /// <summary>
        /// Adds an exercise result to posture run.
        /// NOTE: Is currently used when using manual holding time
        /// </summary>
        /// <param name="exerciseName"></param>
        /// <param name="result"></param>
        public void AddResult(string exerciseName, float result, long ticks)
        {
            // Works like the two-argument overload but also passes ticks to the ExerciseResult
            // constructor.
            if (exerciseResults == null) exerciseResults = new List<ExerciseResult>();

            exerciseResults.Add(new ExerciseResult(exerciseName, result, ticks));
        }
    }
}
