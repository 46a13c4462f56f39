/*
 * Keeps the run's score and exercise statistics, turns squat gestures into per-squat quality
 * values, and reports and stores the results when a game ends. Start finds the player, save and
 * gem controllers, picks squat thresholds by difficulty and registers for gestures. During play,
 * gameplay code calls the obstacle, gem, segment and quest hooks, OnGestureCompleted marks squats,
 * and SquatQuality is polled to turn each marked squat into a quality between 0 and 1. startTimer
 * and StopTimer bound the play time used by the continuous updates and by SaveScores. SaveScores
 * keeps its PlayData for SaveScoreLate, and ClearData resets everything for the next run.
 */
using Newtonsoft.Json;
using PriteFen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using static Mibelia.RestNetwork;

namespace Mibelia
{
    public class ScoreController : MonoBehaviour, GestureListener
    {
        public int points;                  //player points
        public int starPoints;              //points gathered from stars only
        /// <summary>
        /// Counts every missed star; every 40th miss triggers a reminder notification in GemMissed.
        /// </summary>
        public int starMissed;
        public int squats;                  //number of squats performed
        public int dodgesWithoutFailure;    //number of dodges without hitting
        public int squatDodgesWithoutFailure;
        public int surfDodgesWithoutFailure;
        public int walkDodgesWithoutFailure;
        public int pointsWithoutMiss;       //stars gathered (points) without failure (in other words without hitting anything and missing stars)
        public int stepCount;               //steps taken by player in the game
        public int paddleCount;             //amount of paddling player has made in the game
        public int metersTravelled;         //how many meters player has travelled
        public int questionsAnsweredTotal;
        public int questionsAnsweredCorrect;
        /// <summary>
        /// Only boostPoints is written in the code shown here, and only GemMissed writes it,
        /// resetting it to 0.
        /// </summary>
        private readonly int boostConsecutivePoints = 7;
        private int boostPoints = 0;        //collect 7 stars without missing to add these points
        public int pointLostOnHit = 50;     // points lost on hit

        private bool campaignDone = false;

        /// <summary>
        /// Created on the first counted squat; holds Time.realtimeSinceStartup values in the order
        /// squats were counted, oldest first.
        /// </summary>
        private List<float> squatTimeStamps; //keeps track of timings of latest squats

        public UIGameplay uiGameplay;
        public PlayerController playerController;
        private SaveController saveController;
        public GemController gemController;

        public float goodSquats = 0f;
        /// <summary>
        /// Both thresholds and deepTreshold are overwritten in Start from the level fields below
        /// when a save controller is found and its difficulty is 0 to 5.
        /// </summary>
        private float slowSquatTreshold = 0.6f;    //a squat that takes longer than this is considered slow: 0.6f (default)
        private float fastSquatTreshold = 1.3f;    //a squat that takes less than this is considered fast: 1.3f (default)
        /// <summary>
        /// Multiplies the squat duration in the too-fast quality formula, so a larger value lowers
        /// the result for fast squats.
        /// </summary>
        public float punishmentModifier = 1f;
        private float deepTreshold = 1.2f;       //a squat has to go under this value before considered deep; 1.2f
        private readonly string exercisePrefsKey = "MibevikExerciseResults";

        [Header("Squat slowness levels")]
        [Space]
        public float level1SquatSlow;
        public float level2SquatSlow;
        public float level3SquatSlow;
        public float level4SquatSlow;
        public float level5SquatSlow;
        [Header("Squat fastness levels")]
        [Space]
        public float level1SquatFast;
        public float level2SquatFast;
        public float level3SquatFast;
        public float level4SquatFast;
        public float level5SquatFast;
        [Header("Squat Deepness levels")]
        [Space]
        public float level1SquatDeepness;
        public float level2SquatDeepness;
        public float level3SquatDeepness;
        public float level4SquatDeepness;
        public float level5SquatDeepness;
        [Header("Squat Shallowness leves")]
        [Space]
        public float level1SquatShallow;
        public float level2SquatShallow;
        public float level3SquatShallow;
        public float level4SquatShallow;
        public float level5SquatShallow;
        [Header("Dodge difficulty levels")]
        [Space]
        public float level1DodgeDifficulty;
        public float level2DodgeDifficulty;
        public float level3DodgeDifficulty;
        public float level4DodgeDifficulty;
        public float level5DodgeDifficulty;
        [Space]
        public bool timerTicking = false;
        [HideInInspector]
        public float deltaTime = 0;
        public float squatsCombined = 0f;
        /// <summary>
        /// Set through SquatDeepnessUpdater; values above deepTreshold are scored as too shallow in
        /// SquatQuality.
        /// </summary>
        public float squatDeepness = 1f; //changes with camera setting only
        public List<float> qualityOfSquats;                             //0 - 1 number, 1 = good, 0 = bad
        public int obstaclesHit;
        public int obstaclesPassed;
        public int obstaclesPassedSquat;
        public int obstaclesPassedSurf;
        public int obstaclesPassedWalk;
        [HideInInspector]
        public bool squatDone = false;
        public bool isSquatting = false;
        public float startTime;
        float stopTime;
        /// <summary>
        /// velResult and squatDeepnessResult stay set across frames until a squat is recorded, so
        /// both parts of one squat add up to a single quality value.
        /// </summary>
        float velResult = 0f; //used for evaluating individual squat quality
        float squatDeepnessResult = 0f;
        bool perfectSquat = true;
        GameObject lastDodged;
        double playerStopPoint; //нужно, чтобы правильно считать дистанцию для остановки

        /// <summary>
        /// Three slots for the first three hits, each holding seconds since startTime; 0 means that
        /// hit has not happened, which GetHitTimeForHit reports as -1.
        /// </summary>
        private float[] hitTimes; //таймингз, в которые был получен урон
        List<float> runCompleteTimes; //таймингз для того, чтобы считать время, за которое были пройдены сегменты
        /// <summary>
        /// 0 means no segment has completed yet; OnSegmentComplete uses that to treat its first
        /// call as the starting stamp only.
        /// </summary>
        float latestSegmentCompleteTimestamp;

        bool pathSplitting; //flag for knowing if there has been a split in the last segment gen
        Game splitGamemode;
        Dictionary<Game, int> passedConsecutiveSegments; //key: gamemode, value: segments passed consequently (without player being hit)

        private int frameCounter;
        /// <summary>
        /// Set by SaveScores and read by SaveScoreLate, so a late submit sends the same play
        /// record; ClearData sets it back to null.
        /// </summary>
        private PlayData latestPlayData;

        // Start is called before the first frame update
        void Start()
        {
            // The controllers are looked up once here, so objects created after Start are not
            // picked up.
            playerController = FindObjectOfType(typeof(PlayerController)) as PlayerController;
            saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
            gemController = FindObjectOfType<GemController>();
            isSquatting = false;
            timerTicking = false;

            points = 0;
            starPoints = 0;
            starMissed = 0;
            squats = 0;
            goodSquats = 0f;
            squatDeepness = 1f;
            obstaclesHit = 0;
            perfectSquat = true;
            qualityOfSquats = new List<float>();

            // uiGameplay stays at its Inspector value if the UI controller or its gameplay view is
            // missing.
            if (UIController.instance && UIController.instance.uiGameplay)
            {
                uiGameplay = UIController.instance.uiGameplay.GetComponent<UIGameplay>();
            }

            if (saveController)
            {
                // Difficulties 0 and 1 share the level 1 values; any other level leaves the
                // current threshold values in place.
                switch (saveController.gameSave.difficultyLevel)
                {
                    case 0:
                    case 1:
                        slowSquatTreshold = level1SquatSlow;
                        fastSquatTreshold = level1SquatFast;
                        deepTreshold = level1SquatDeepness;
                        break;
                    case 2:
                        slowSquatTreshold = level2SquatSlow;
                        fastSquatTreshold = level2SquatFast;
                        deepTreshold = level2SquatDeepness;
                        break;
                    case 3:
                        slowSquatTreshold = level3SquatSlow;
                        fastSquatTreshold = level3SquatFast;
                        deepTreshold = level3SquatDeepness;
                        break;
                    case 4:
                        slowSquatTreshold = level4SquatSlow;
                        fastSquatTreshold = level4SquatFast;
                        deepTreshold = level4SquatDeepness;
                        break;
                    case 5:
                        slowSquatTreshold = level5SquatSlow;
                        fastSquatTreshold = level5SquatFast;
                        deepTreshold = level5SquatDeepness;
                        break;
                    default:
                        break;
                }
                // Registration for gestures only happens when a save controller was found, so
                // without one OnGestureCompleted is never reached through GestureManager.
                if (GestureManager.instance)
                {
                    GestureManager.instance.RegisterListener(this);
                }
            }

            // These collections are created here, so ClearData's loop over hitTimes needs Start to
            // have run first.
            hitTimes = new float[3];
            passedConsecutiveSegments = new Dictionary<Game, int>();
            runCompleteTimes = new List<float>();
        }
        /// <summary>
        /// Order matters: startTime is set before the player starts, so elapsed time and hit
        /// timings count from this moment.
        /// </summary>
        public void startTimer()
        {
            startTime = Time.time;
            UITimer uiTimer = FindObjectOfType<UITimer>();
            // Falls back to searching the gameplay UI including inactive children when no active
            // UITimer is found.
            if(uiTimer == null && UIController.instance)
            {
                uiTimer = UIController.instance.uiGameplay.GetComponentInChildren<UITimer>(true);
            }
            playerController.GameStart();
            uiTimer.TimerRunning(true);
            playerController.uiGameplay.ShowExerciseForGamemode(playerController.game);
        }

        /// <summary>
        /// stopTime is only taken while the game is not finished; after the finish flag is set, a
        /// later call leaves the earlier stop time unchanged.
        /// </summary>
        public void StopTimer()
        {
            if(!playerController.gameFinished)
            {
                stopTime = Time.time;
                if(UIController.instance) UIController.instance.uiGameplay.GetComponentInChildren<UITimer>(true).TimerRunning(false);
            } 
        }

        /// <summary>
        /// Uses the stopped span when the timer was stopped after its last start; otherwise the
        /// timer still runs and the live time is used. Example: startTime 30 and stopTime 0 (never
        /// stopped) give Time.time - 30.
        /// </summary>
        public float GetPlayTime()
        {
            float playtime = stopTime - startTime;
            if(startTime > stopTime)
            {
                playtime = Time.time - startTime;
            }
            return playtime;
        }
        /// <summary>
        /// Resets the run state for a new game and resets quests; startTime 0 makes GetElapsedTime
        /// return 0 and stops ObstacleHit from recording hit times until startTimer runs again.
        /// </summary>
        public void ClearData(){
            isSquatting = false;
            timerTicking = false;
            latestPlayData = null;
            points = 0;
            starPoints = 0;
            starMissed = 0;
            pointsWithoutMiss = 0;
            dodgesWithoutFailure = 0;
            squatDodgesWithoutFailure = 0;
            surfDodgesWithoutFailure = 0;
            walkDodgesWithoutFailure = 0;
            squats = 0;
            stepCount = 0;
            paddleCount = 0;
            metersTravelled = 0;
            goodSquats = 0f;
            squatDeepness = 1f;
            obstaclesHit = 0;
            obstaclesPassed = 0;
            obstaclesPassedSquat = 0;
            obstaclesPassedSurf = 0;
            obstaclesPassedWalk = 0;
            perfectSquat = true;
            qualityOfSquats = new List<float>();
            campaignDone = false;
            frameCounter = 0;
            QuestManager.Instance.ResetQuests();

            for(int i = 0; i < hitTimes.Length; i++)
            {
                hitTimes[i] = 0; //клир таймингов получения урона
            }
            if(runCompleteTimes != null) runCompleteTimes.Clear(); //клир таймингов сегментов
            latestSegmentCompleteTimestamp = 0;

            startTime = 0;
            if(passedConsecutiveSegments != null) passedConsecutiveSegments.Clear();
        }

        private void OnDisable()
        {
        }

        /// <summary>
        /// StopAllCoroutines also ends any other coroutine running on this component, such as the
        /// session end started by SaveScores, so only one update loop runs afterwards.
        /// </summary>
        public void StartContinuosGameUpdates()
        {
            StopAllCoroutines();
            StartCoroutine(ContinuosUpdates(4));
        }

        /// <summary>
        /// Sends distance, points and elapsed minutes every sendEvery seconds, with a floor of 2
        /// seconds, after a first 5-second pause, until the game is finished.
        /// </summary>
        private IEnumerator ContinuosUpdates(float sendEvery)
        {
            if(sendEvery < 2) sendEvery = 2;
            WaitForSeconds wait = new WaitForSeconds(sendEvery);
            yield return new WaitForSeconds(5f); //wait a while in the beginning
            while(!playerController.gameFinished)
            {
                Network.instance.ConstantUpdate(metersTravelled, points, GetElapsedTime()/60f);
                yield return wait;
            }
        }

        /// <summary>
        /// Reports an early exit with the same play time rule as GetPlayTime, but only when more
        /// than 5 seconds were played and the network is connected.
        /// </summary>
        public void LogUnfinishedGame(){
            float playtime = stopTime - startTime;
            if(startTime > stopTime)
            {
                playtime = Time.time - startTime;
            }
            
            if(Network.instance != null && playtime > 5f && Network.IsConnected ) Network.instance.LeaveGameEarly(0, metersTravelled, points, playtime/60f, "", GameEventManager.instance != null ? GameEventManager.instance.GetEventsJSON() : "");       

            //post early ending to network
        }

        /// <summary>
        /// Builds the PlayData for the run, asks ScoreEngine for the final score and sends or
        /// stores the results. Which path is used depends on whether custom exercises are set and
        /// whether training mode is on. Local saving only happens once the game is finished.
        /// </summary>
        public void SaveScores(string playerId = "")
        {

            if (SaveController.instance != null)
            {
                if(MibevikData.playerId != null && MibevikData.playerId.Length > 0){
                    playerId = MibevikData.playerId;
                }

                float playtime = stopTime - startTime;
                if(startTime > stopTime)
                {
                    playtime = Time.time - startTime;
                }
                float avgquality = AverageSquatQuality();   //overall quality of squats made in the game 
                int calculatedSquats = 0;                             //amount of squats to consider for this game
                calculatedSquats = squats;
                // -99 only fills CreatePlayData's score argument; the real score from ScoreEngine
                // replaces it on gameSave below.
                int score = -99;                        //this should be updated at the end in case the Score type is not simple points
                string scoreType = "SCORETYPE";

                int diff = 1;
                if(saveController){
                    diff = saveController.gameSave.difficultyLevel;
                }
                
                PlayData gameSave = SaveController.CreatePlayData(points, playtime, calculatedSquats, avgquality, obstaclesHit, diff, stepCount, questionsAnsweredTotal,
                    questionsAnsweredCorrect, paddleCount, playerController.gameOver, playerController.GetParTime(), metersTravelled, score, scoreType);

                // A score the engine can compute for the running game is preferred; otherwise it
                // is derived from the PlayData just built.
                if(ScoreEngine.instance.CanCalculateCurrentScore())
                {
                    score = ScoreEngine.instance.GetScoreForCurrentGame();
                }
                else
                {
                    score = ScoreEngine.instance.GetScoreForGame (gameSave);
                }
                
                gameSave.score = score;
                gameSave.scoreType = ScoreEngine.instance.GetCurrentScoreType();
                MibevikData.Instance.latestScore = score;

                // Kept so SaveScoreLate can send this same record later.
                latestPlayData = gameSave;

                if (MibevikData.Instance.exercises == null)
                {

                    // The session result is posted only when no QR read is expected after the game
                    // and more than 5 seconds were played.
                    if ((!MibevikData.Instance.showQrReader || !MibevikData.Instance.qrReaderAfterGame) && RestNetwork.instance != null && gameSave.playtime > 5f) //Tulospostit vain jos ei odoteta qoikka
                    {
                        StartCoroutine(RestNetwork.instance.EndSession(score, metersTravelled, points, playtime / 60f, "exer", GameEventManager.instance != null ? GameEventManager.instance.GetEventsJSON() : "", "meta"));
                        
                        if (MibevikData.playerId != null && MibevikData.playerId.Length > 0)
                        {
                            if(MibevikData.playerName != null)
                            {
                                MibevikData.Instance.latestPlayerName = MibevikData.playerName;
                            }
                        }
                    }
                }
                else if(!MibevikData.Instance.trainingMode)
                {
                    #region Local exercise results in PlayerPrefs

                    string exerResultsJson = PlayerPrefs.GetString(exercisePrefsKey, "");
                    Dictionary<long, ExerciseResult[]> resultsDictionary = null;
                    if (exerResultsJson == "")
                    {
                        resultsDictionary = new Dictionary<long, ExerciseResult[]>();
                    }
                    else
                    {
                        resultsDictionary = JsonConvert.DeserializeObject<Dictionary<long, ExerciseResult[]>>(exerResultsJson);
                        // Deserializing can give null, for example for a stored JSON null, so an
                        // empty dictionary is used instead.
                        if(resultsDictionary == null)
                        {
                            resultsDictionary = new Dictionary<long, ExerciseResult[]>();
                        }
                    }

                    resultsDictionary.Add(DateTime.UtcNow.Ticks, MibevikData.Instance.exerciseResults.ToArray());

                    PlayerPrefs.SetString(exercisePrefsKey, JsonConvert.SerializeObject(resultsDictionary));
                    PlayerPrefs.Save();
                    #endregion

                    ExerciseData exerData = new ExerciseData
                    {
                        customExercises = MibevikData.Instance.exercises,
                        results = MibevikData.Instance.exerciseResults.ToArray()
                    };

                    string formattedJson = JsonConvert.SerializeObject(exerData);

                    if (Network.instance != null && gameSave.playtime > 5f && Network.IsConnected)
                    {
                        Network.instance.FinishSession(score, metersTravelled, points, playtime / 60f, formattedJson, GameEventManager.instance != null ? GameEventManager.instance.GetEventsJSON() : "", "meta");
                        if (MibevikData.playerId != null && MibevikData.playerId.Length > 0)
                        {
                            if(MibevikData.playerName != null)
                            {
                                MibevikData.Instance.latestPlayerName = MibevikData.playerName;
                            }
                        }
                    }
                }

                // Only finished games update the last game save and the local score list;
                // unfinished runs over 10 seconds are only logged.
                if(playerController.gameFinished == true)
                {
                    SaveController.instance.UpdateLastGameSave (gameSave);
                    SaveScoreLocally(score);
                    Logger.instance.Log(LogLevel.Info, $"Finished game: {JsonUtility.ToJson(gameSave)}");
                }
                else if(gameSave.playtime > 10f)
                {
                    Logger.instance.Log(LogLevel.Info, $"Unfinished game: {JsonUtility.ToJson(gameSave)}");
                }
            }
        }

        /// <summary>
        /// Resends the finish to the network using the record and score kept by the last
        /// SaveScores, so that call must come first and no ClearData may happen in between.
        /// </summary>
        public void SaveScoreLate(string playerId = "")
        {
            if (latestPlayData == null)
            {
                Debug.LogError("ERROR: No latest play data found for late score save");
                return;
            }

            PlayData gameSave = latestPlayData;

            int score = MibevikData.Instance.latestScore;

            if(Network.instance != null && gameSave.playtime > 5f && Network.IsConnected) 
            {
                Network.instance.FinishSession(score, metersTravelled, points, gameSave.playtime/60f, "exer", GameEventManager.instance != null ? GameEventManager.instance.GetEventsJSON() : "", "meta");
                if (MibevikData.playerId != null && MibevikData.playerId.Length > 0)
                {
                    if(MibevikData.playerName != null)
                    {
                        MibevikData.Instance.latestPlayerName = MibevikData.playerName;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the score to the list of the current program in the "localscores" PlayerPrefs
        /// JSON; the program enum value is used as the index into scoreArrays.
        /// </summary>
        private void SaveScoreLocally(int score)
        {
            string localScoresStr = PlayerPrefs.GetString("localscores", "");
            LocalScores localScores;
            if (localScoresStr.Equals(""))
            {
                localScores = new LocalScores();
            }
            else
            {
                localScores = JsonUtility.FromJson<LocalScores>(localScoresStr);
            }

            // An empty slot for this program gets a new ScoreArray before the score is added.
            if (localScores.scoreArrays[(int)MibevikData.Instance.program] == null)
            {
                localScores.scoreArrays[(int)MibevikData.Instance.program] = new ScoreArray();
            }
            // Local entries are always stored as the guest with a fixed id and the localized guest
            // name, and as the "Guest" user by which the score screen's list finds the latest one.
            LocationScore scoreStamp = new LocationScore
            {
                userId = "000000000000",
                userName = LocalizationManager.instance.GetText("QR_GUESTNAME"),
                user = new User { displayName = "Guest" },
                score = score,
                anonymousAvatar = MibevikData.anonymousAvatar,
            };
            localScores.scoreArrays[(int)MibevikData.Instance.program].scores.Add(scoreStamp);

            PlayerPrefs.SetString ("localscores", JsonUtility.ToJson(localScores));
        }

        //calculates the quality of squats that are done
        public void SquatQuality()
        {
            // Runs every frame it is called: while timerTicking is true it only adds to the squat
            // duration, and scoring starts on the first call after ticking stops.
            if (timerTicking)
                deltaTime += Time.deltaTime;
            if (!timerTicking && deltaTime > 0)
            {
                // Example with a slow threshold of 0.6: a 1.6-second squat gives velResult = 1 -
                // (1.0 / 10) = 0.9.
                if (deltaTime > slowSquatTreshold) //SQUAT TOO SLOW
                {
                    velResult = 1 - ((deltaTime - slowSquatTreshold)/10);
                    perfectSquat = false;
                }
                else if (deltaTime < fastSquatTreshold) //SQUAT TOO FAST
                {
                    // Example with a slow threshold of 0.6, a fast threshold of 1.3 and a modifier
                    // of 1: a 0.5-second squat is not slow, so velResult = 1 - (0.5 + 1.3) / 10 =
                    // 0.82.
                    velResult = 1 - ((deltaTime*punishmentModifier + fastSquatTreshold) / 10);
                    perfectSquat = false;
                }

                //trying out a new deepness evaluation
                if (squatDeepness > deepTreshold)
                {
                    // Example: deepness 1.5 with a threshold of 1.2 gives 1 - 0.3 = 0.7.
                    squatDeepnessResult = (1 - (squatDeepness - deepTreshold));
                    perfectSquat = false;
                }

                //player stopped squatting and we are tracking a squat
                if (!isSquatting && squatDone)
                {
                    if (velResult > 0 || squatDeepnessResult > 0)
                    {
                        // Example: velResult 0.9 and no deepness penalty give 1 - (0.9 + 0) / 2 =
                        // 0.55.
                        qualityOfSquats.Add(1 - ((velResult + squatDeepnessResult) / 2)); //quality = average of velResult and squatDeepnessResult; 1 - (velResult + squatDeepnessResult) / 2

                        velResult = 0; //reset the result, so that quality is not negative
                        squatDeepnessResult = 0;
                        squatDone = false; //squat is done and recorded
                        deltaTime = 0;
                        perfectSquat = true;
                        // Returning here skips the perfect-squat branch, so a penalized squat is
                        // never also counted as good.
                        return;
                    }
                }

                //hack to store 100p% squat results
                if (!isSquatting && perfectSquat)
                {
                    goodSquats += 1f;
                    qualityOfSquats.Add(1);
                    deltaTime = 0;
                    squatDone = false;
                    perfectSquat = true;
                }
            }
        }

        /// <summary>
        /// Example: 3 perfect squats out of 4 stored qualities give 0.75.
        /// </summary>
        public float SquatSuccessPercentage()
        {
            // With no stored squat qualities there is nothing to rate, so the result is 0.
            return qualityOfSquats.Count > 0 ? goodSquats / qualityOfSquats.Count : 0f;
        }

        /// <summary>
        /// Each completed quest adds 100 points and passes the quest name to the player controller.
        /// </summary>
        public void OnQuestComplete(QuestData questData)
        {
            Debug.Log(questData.questName + " complete at " + Time.unscaledTime.ToString());
            points += 100;
            playerController.CampaignComplete(questData.questName);

        }
        
        /// <summary>
        /// The first call only sets the starting stamp. Each later call stores the time since the
        /// previous segment, but only for Walk segments, and clears the path split flag. Example:
        /// stamps at 10 and 42 s add 32.
        /// </summary>
        public void OnSegmentComplete(Game gamemode)
        {
            if(runCompleteTimes == null)
            {
                runCompleteTimes = new List<float>();
            }

            if(latestSegmentCompleteTimestamp == 0) //eka generointi, ei tallenneta aikaa
            {
                latestSegmentCompleteTimestamp = Time.time;
            }
            else
            {
                if(gamemode == Game.Walk)
                {
                    runCompleteTimes.Add(Time.time - latestSegmentCompleteTimestamp);
                }
                latestSegmentCompleteTimestamp = Time.time;
                pathSplitting = false;
            }
        }

        public void OnPathSplit(Game gamemode)
        {
            pathSplitting = true;
            splitGamemode = gamemode;
        }
        
        
        /// <summary>
        /// Sums every stored quality into squatsCombined and divides by the count. Example:
        /// qualities 1, 0.55 and 0.7 average to 0.75.
        /// </summary>
        public float AverageSquatQuality()
        {
            squatsCombined = 0f;
            foreach (float quality in qualityOfSquats)
            {
                squatsCombined = squatsCombined + quality;
            }
            // A game without squats (an empty quality list) has an average quality of 0.
            return qualityOfSquats.Count > 0 ? (squatsCombined / qualityOfSquats.Count) : 0f;
        }

        /// <summary>
        /// Stores the latest squat progress value that SquatQuality compares with deepTreshold.
        /// </summary>
        public void SquatDeepnessUpdater(float progress)
        {
            squatDeepness = progress;
        }

        // <summary>
        // Time interval, in seconds, between latest squats. Example: if you use a parameter of 2
        // this will return the time between the latest squat and the one you did before it.
        // 
        // Expects a parameter 'squats' (int), which is the "interval" for how many squats to count from
        // the latest. So if you want the interval from get 3 consecutive squats done, use 3.
        // </summary>
        // <returns></returns>
        public float GetIntervalForLatestSquats(int squats)
        {
            // Returns -1 when fewer than the requested squats are stored or fewer than two are
            // asked for. Example: stamps 1, 3, 6 and 10 with squats = 3 give 10 - 3 = 7 seconds.
            if(squatTimeStamps == null || squatTimeStamps.Count<squats || squats<=1) return -1;
            return squatTimeStamps[squatTimeStamps.Count-1]-squatTimeStamps[squatTimeStamps.Count-squats];
        }
        // Achievement reward
        public void AchievementRewardBoost(float duration)
        {
            playerController.SuperBoost(duration);
        }

        /// <summary>
        /// Calling it again for the same obstacle object counts only once; a different obstacle
        /// adds one to the streak.
        /// </summary>
        public void ObstacleDodged(GameObject obstacle)
        {
            if(lastDodged != obstacle){
                dodgesWithoutFailure = dodgesWithoutFailure + 1;
                lastDodged = obstacle;
            }
        }

        public float GetElapsedTime()
        {
            // Returns 0 until startTimer has set startTime.
            if(startTime<=0) return 0f;
            return Time.time-startTime;
        }
        // <summary>
        // Returns the time that has passed since start of timer, when the hit indicated by hitNumber was received
        // Expects integer between 0 and 2 inclusive, will return -1 if parameter is out of range
        // </summary>
        // <param name="hitNumber"></param>
        // <returns>Time since start of timer to time of indicated hit. Returns -1 if hitNumber parameter is outside range or the indicated hit has not happened</returns>
        public float GetHitTimeForHit(int hitNumber)
        {
            // Slots that still hold 0 are treated as no hit, so a hit recorded at exactly 0
            // seconds reads as -1.
            if(hitNumber<0 || hitNumber>=hitTimes.Length) return -1f;
            if(hitTimes[hitNumber]==0) return -1f;
            return hitTimes[hitNumber];
        }

        public void ObstacleHit()
        {
            // Only the first three hits get a time, and only once the timer has started; the hit
            // count and the streak reset happen for every hit.
            if(obstaclesHit < hitTimes.Length && startTime != 0f){
                hitTimes[obstaclesHit] = Time.time-startTime;
            }
            obstaclesHit = obstaclesHit + 1;
            dodgesWithoutFailure = 0;
        }

        public void TimeUnderPar()
        {
            points += 10;
        }

        /// <summary>
        /// A perfect pass adds 8 points and any other pass adds 5.
        /// </summary>
        public void ObstaclePassed(bool perfect = false)
        {

            obstaclesPassed = obstaclesPassed + 1;
            if(perfect)
            {
                points += 8;
            }
            else
            {
                points += 5;
            }
        }

        /// <summary>
        /// Idle and unlisted modes change nothing; the other modes each raise their own pass count
        /// and dodge streak.
        /// </summary>
        public void ObstaclePassedInMode(Game gamemode)
        {
            switch (gamemode)
            {
                case Game.Idle:
                    break;
                case Game.Squat:
                    obstaclesPassedSquat = obstaclesPassedSquat + 1;
                    squatDodgesWithoutFailure = squatDodgesWithoutFailure + 1;
                    break;
                case Game.Paddle:
                    obstaclesPassedSurf = obstaclesPassedSurf + 1;
                    surfDodgesWithoutFailure = surfDodgesWithoutFailure + 1;
                    break;
                case Game.Walk:
                    obstaclesPassedWalk = obstaclesPassedWalk + 1;
                    walkDodgesWithoutFailure = walkDodgesWithoutFailure + 1;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets only the streak of the given mode; the overall streak is reset in ObstacleHit.
        /// </summary>
        public void ObstacleHitInMode(Game gamemode)
        {
            switch (gamemode)
            {
                case Game.Idle:
                    break;
                case Game.Squat:
                    squatDodgesWithoutFailure = 0;
                    break;
                case Game.Paddle:
                    surfDodgesWithoutFailure = 0;
                    break;
                case Game.Walk:
                    walkDodgesWithoutFailure = 0;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds the gem value to total points, star points and the no-miss streak together.
        /// </summary>
        public void GemCollected(int gemValue = 1)
        {
            points += gemValue;
            starPoints += gemValue;
            pointsWithoutMiss += gemValue;
        }

        /// <summary>
        /// A miss resets the no-miss streak and boostPoints. The reminder shows on the 40th, 80th
        /// and each further 40th miss, and only when a UI controller exists.
        /// </summary>
        public void GemMissed()
        {
            starMissed++;
            pointsWithoutMiss = 0;
            boostPoints = 0;
            if(starMissed % 40 == 0 && UIController.instance){
                UIController.instance.Notify(LocalizationManager.instance.GetText("F_STARS")); //You need to collect stars!   
            }
        }
        public float GetGemCollectPercentage()
        {
            // points also grows from obstacles, quests and par time, so this ratio can go above 1.
            // Example: 50 points with 200 gems gives 0.25.
            if(!gemController || GemController.gemMaxCount == 0) return 0f;
            return (float)points / GemController.gemMaxCount;
        }
        public void PlayerStoppedAt(double percent)
        {
            playerStopPoint = percent;
        }
        /// <summary>
        /// Example: spline at 0.45 after a stop at 0.40 gives 0.05.
        /// </summary>
        public float GetPlayerMotionPercent()
        {
            return (float)(playerController.GetSplinePercent() - playerStopPoint);
        }
        public bool RunCompletedInSeconds(int meters, float seconds)
        {
            // Example: 250 meters checks the latest 2 segment times. With times 30, 28 and 25 it
            // sums 28 + 25 = 53 and compares that with seconds. Under 100 meters nothing is
            // summed, so any positive seconds value passes.
            int segmentsToCheck = (int)meters/100; //kumpaa segmenttiä tässä tarkastellaan

            if(runCompleteTimes == null || runCompleteTimes.Count < segmentsToCheck) {
                return false; //tarvittava data tarkastelua varten ei ole saatavilla, joten lasketaan tämä quest epäonnisutneeksi
            }

            float segmentTime = 0;
            for(int i = 0; i < segmentsToCheck; i++)
                segmentTime += runCompleteTimes[runCompleteTimes.Count-i-1];

            if(segmentTime < seconds) Debug.Log("RunInSeconds Completed in " + segmentTime);
            return segmentTime < seconds;
        }

        public int GetConsecutiveSegmentsPassedInMode(Game gamemode)
        {
            // Modes with no entry count as 0 segments passed.
            if(passedConsecutiveSegments.ContainsKey(gamemode))
                return passedConsecutiveSegments[gamemode];
            else return 0;
        }
        

        public void OnGestureCompleted(GenericGesture gesture)
        {
            

            // While an overlay blocks movement, squats are not counted or time-stamped, but
            // squatDone is still set below, so SquatQuality still scores the movement.
            bool movementBlockedByInput = UIController.instance != null && UIController.instance.IsOverlayBlockingMovement();


            if (gesture.Name == "squat")
            {
                if(!movementBlockedByInput) //If exercising is hampered, do not count squats in during that time
                {
                    if(squatTimeStamps == null) squatTimeStamps = new List<float>();
                    squatTimeStamps.Add(Time.realtimeSinceStartup);
                    squats = squats + 1;
                }

                squatDone = true;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
