/*
 * Keeps a single persistent GameSave plus today's ranked list of results, loading both through
 * SaveLoadFile in Awake and writing them back whenever the component is disabled. A finished
 * game's PlayData goes through UpdateLastGameSave, which stores it as the last game and adds it to
 * the session and overall totals. It also goes through UpdateDailyResults, which ranks it with
 * ScorePlayDataComparer and records its position in latestResultRank. Dates on the PlayData
 * records decide whether a record is newer and whether the daily list belongs to another day.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Mibelia
{
    public class SaveController : MonoBehaviour
    {
        public static SaveController instance;
        public GameSave gameSave;

        public List<PlayData> dailyResults;
        /// <summary>
        /// Cap on the daily list; once the list is full, a new result can only replace the lowest
        /// entry.
        /// </summary>
        private readonly int resultMaxSize = 64;
        /// <summary>
        /// Index of the most recent result in the sorted daily list, or -1 when no matching entry
        /// is in the list.
        /// </summary>
        public int latestResultRank = -1;
        public Game previousGame;
        /// <summary>
        /// Neither flag is changed in this class, so scores are always loaded and a change of day
        /// always clears the list.
        /// </summary>
        bool loadScores = true;
        bool clearDailyScores = true;
        
        
        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(this.gameObject);
                dailyResults = new List<PlayData>();
            }
            else if (instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            
            // Only the kept instance reaches this load, because a duplicate returned above.
            LoadFromDisk();
        }

        private void OnDisable()
        {
            // Saving on disable also folds the last game into the totals before writing.
            SaveToDisk();
        }

        public static PlayData CreatePlayData()
        {
            return new PlayData
            {
                lastPlayedDate = System.DateTime.Now
            };
        }

        public static PlayData CreatePlayData(
            int currency,
            float playtime,
            int squats,
            float squatsQuality,
            int obstaclesHit,
            int difficulty,
            int steps,
            int questiontotal,
            int questioncorrect,
            int paddles,
            bool completeGame,
            float parTime,
            int meters,
            int score,
            string scoreType)
        {
            return new PlayData
            {
                currency = currency,
                playtime = playtime,
                squats = squats,
                squatsQuality = squatsQuality,
                obstaclesHit = obstaclesHit,
                difficulty = difficulty,
                steps = steps,
                questionsAnswered = questiontotal,
                correctAnswers = questioncorrect,
                paddles = paddles,
                completeGame = completeGame,
                parTime = parTime,
                meters = meters,
                score = score,
                scoreType = scoreType,
                lastPlayedDate = System.DateTime.Now
            };
        }

        public void UpdateLastGameSave(PlayData gamePlayData)
        {
            // Accepts the record only when it is strictly newer than the stored last game and
            // carries a real date. The same record passed twice is therefore stored and summed
            // only once, and a PlayData with an unset date is ignored.
            if (System.DateTime.Compare(gameSave.playDataGame.lastPlayedDate, gamePlayData.lastPlayedDate) < 0
                && gamePlayData.lastPlayedDate != System.DateTime.MinValue)
            {
                gameSave.playDataGame = gamePlayData;
                UpdateSessionAndOverallSave();
            }
        }

        public void UpdateDailyResults(PlayData gamePlayData)
        {
            // Games shorter than ten seconds of playtime are not ranked and leave latestResultRank
            // unchanged.
            if(gamePlayData.playtime < 10f)
            {
                return;
            }

            ScorePlayDataComparer comparer = new ScorePlayDataComparer();

            if(clearDailyScores && dailyResults.Count > 0)
            {
                // When the new result's calendar date differs from that of the entry at index 0,
                // the whole list is emptied before the result is added.
                if(gamePlayData.lastPlayedDate.Date != dailyResults[0].lastPlayedDate.Date)
                {
                    Debug.Log("SAVECONTROLLER: Clearing daily scores from day: " + dailyResults[0].lastPlayedDate.ToString("dddd, dd MMMM yyyy"));
                    dailyResults.Clear();
                }
            }

            // At 64 entries the last slot, the lowest after the previous sort, is replaced by a
            // better result rather than growing the list.
            if (dailyResults.Count == resultMaxSize)
            {
                // A negative comparison means the new result ranks ahead of the current last
                // entry; otherwise the new result is dropped.
                if (comparer.Compare(gamePlayData, dailyResults[resultMaxSize - 1]) < 0)
                {
                    dailyResults[resultMaxSize - 1] = gamePlayData;
                }
            }
            else
            {
                dailyResults.Add(gamePlayData);
            }

            dailyResults.Sort(comparer);
            // The rank is looked up after sorting, so it is the result's final position in the
            // list.
            latestResultRank = dailyResults.IndexOf(gamePlayData);
        }

        void UpdateSessionAndOverallSave()
        {
            if (gameSave != null)
            {
                // The last game is added to the session and overall totals only when both totals
                // carry an older date than it and it has a real date.
                if (System.DateTime.Compare(gameSave.playDataSession.lastPlayedDate, gameSave.playDataGame.lastPlayedDate) < 0
                && System.DateTime.Compare(gameSave.playDateOverall.lastPlayedDate, gameSave.playDataGame.lastPlayedDate) < 0
                && gameSave.playDataGame.lastPlayedDate != System.DateTime.MinValue)
                {
                    gameSave.playDataSession += gameSave.playDataGame;
                    gameSave.playDateOverall += gameSave.playDataGame;
                }

                // The difficulty is copied from the current JSON configuration on every call,
                // whether or not the totals changed; JSONHandler.instance must exist.
                gameSave.difficultyLevel = JSONHandler.instance.currentConfig.GameSettings.difficultyLevel;
            }
        }

        public void ClearData()
        {
            // A zeroed record stamped with the current time passes the newer-than check, replacing
            // the last game, and then goes through the same totals update as a real game.
            UpdateLastGameSave(CreatePlayData(0, 0f, 0, 0f, 0, 0, 0, 0, 0, 0, false, 0f, 0, 0, ""));
        }

        public void SaveToDisk()
        {
            UpdateSessionAndOverallSave();
            SaveLoadFile.Save(gameSave);
            SaveLoadFile.SaveScores(dailyResults);
        }

        public void LoadFromDisk()
        {
            // Load returns null only when an existing file cannot be read; a missing file yields a
            // fresh GameSave.
            gameSave = SaveLoadFile.Load();
            if (gameSave == null)
            {
                gameSave = new GameSave();
            }
            else
            {
                // A loaded save keeps only its overall totals; the last-game and session records
                // start empty on each run.
                gameSave.playDataGame = new PlayData();
                gameSave.playDataSession = new PlayData();
            }

            if (loadScores)
            {
                //For daily scores
                dailyResults = SaveLoadFile.LoadScores();
                // When there is no file for today, or the file failed to parse, an empty list is
                // used instead.
                if (dailyResults == null)
                {
                    dailyResults = new List<PlayData>();
                }
            }
        }

    }
}
