/*
 * Owns the active competition for the whole run. Awake keeps one persistent instance, reads
 * Competition.json and builds one of two competitions: a daily-limited one with a shuffled prize
 * pool, or a simple random one. DidScoreWin checks that a competition is loaded and running and
 * that canWin is set, then delegates to it. UpdatePrizePoolWithQuery later removes prizes that
 * were already won and hands their dates to the competition. GetPrize returns either the generic
 * prize string or the next pooled prize.
 */
using System.IO;
using UnityEngine;
using System;
using PriteFen;

namespace Mibelia
{
    public class CompetitionManager : MonoBehaviour
    {
        public static CompetitionManager instance = null;

        public Competition currentCompetition;

        public PrizePool prizePool;

        public string competitionName = "";

        public bool canWin = true;

        public bool competitionRunning = false;

        /// <summary>
        /// A failed load leaves competitionRunning false, so DidScoreWin returns false. A duplicate
        /// destroys only this component, not its GameObject.
        /// </summary>
        void Awake()
        {
            //Destroy others, singleton!
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);

                if (!LoadCompetition())
                {
                    return;
                }
                competitionRunning = true;
            }
            else if (instance != this)
            {
                Destroy(this);
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        bool LoadCompetition()
        {
            Debug.Log("Loading competition");

            // The path is relative, so the file is looked up in the process's working directory.
            if (!File.Exists("Competition.json"))
            {
                Debug.Log("No competition file found");
                return false;
            }

            var json = File.ReadAllText("Competition.json");

            // JsonUtility maps fields by name, and fields missing from the file stay null, which
            // the competitionType check below catches.
            CompetitionJSON competitionData = JsonUtility.FromJson<CompetitionJSON>(json);
            if (competitionData == null)
            {
                Debug.Log("Cannot load competition from json");
                return false;
            }

            if (competitionData.competitionType == null)
            {
                Debug.Log("Cannot load competition from json");
                return false;
            }

            // Type names are matched exactly, and an unknown type falls through to the simple
            // random competition.
            switch (competitionData.competitionType)
            {
                case "RandomLimit":

                    if (competitionData.competitionName != null && competitionData.competitionName.Length > 0)
                    {
                        competitionName = competitionData.competitionName;
                    }
                    else
                    {
                        competitionName = "Competition";
                    }

                    // Thresholds and odds are fixed here: 5 stars, 9 meters, 15 s, chance 1.0 and
                    // no games between wins. Only the name, dates and prizes come from the file.
                    // DateTime.Parse throws on a missing or unparseable date, which ends the rest
                    // of Awake.
                    currentCompetition = new CompetitionRandomChanceDailyLimit(5, 9, 15.0f, 1.0f, 0, DateTime.Parse(competitionData.startDate), DateTime.Parse(competitionData.endDate));
                    Debug.Log((currentCompetition as CompetitionRandomChanceDailyLimit).ActiveDates());

                    // Without a prize list, the existing pool is left untouched.
                    if (competitionData.prizeListStrings != null && competitionData.prizeListStrings.Length > 0)
                    {
                        Debug.Log("Prize list found. Prize amount: " + competitionData.prizeListStrings.Length);

                        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>(competitionData.prizeListStrings);
                        int n = list.Count;
                        // Fisher–Yates shuffle. Random.Range with int arguments excludes its upper
                        // bound, so k falls in 0..n and each slot from the end receives a
                        // uniformly chosen remaining item. With three prizes, n = 2 picks k in
                        // 0..2, then n = 1 picks k in 0..1.
                        while (n > 1)
                        {
                            n--;
                            int k = UnityEngine.Random.Range(0, n + 1);
                            string value = list[k];
                            list[k] = list[n];
                            list[n] = value;
                        }
                        prizePool = new PrizePool();
                        prizePool.prizes = list;
                    }

                    canWin = true;

                    break;

                case "RandomSimple":
                default:

                    if (competitionData.competitionName != null && competitionData.competitionName.Length > 0)
                    {
                        competitionName = competitionData.competitionName;
                    }
                    else
                    {
                        competitionName = "Competition";
                    }

                    currentCompetition = new CompetitionRandomChance();
                    // The simple competition always reports generic prizes, so no pool is kept.
                    prizePool = null;

                    canWin = true;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Fills a pool with fifteen numbered prize strings and shuffles it the same way
        /// LoadCompetition does.
        /// </summary>
        void InitPrizePool()
        {
            prizePool = new PrizePool();

            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            list.Add("Prize#1");
            list.Add("Prize#2");
            list.Add("Prize#3");
            list.Add("Prize#4");
            list.Add("Prize#5");
            list.Add("Prize#6");
            list.Add("Prize#7");
            list.Add("Prize#8");
            list.Add("Prize#9");
            list.Add("Prize#10");
            list.Add("Prize#11");
            list.Add("Prize#12");
            list.Add("Prize#13");
            list.Add("Prize#14");
            list.Add("Prize#15");

            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                string value = list[k];
                list[k] = list[n];
                list[n] = value;
            }

            prizePool.prizes = list;
        }

        /// <summary>
        /// Errors in the reply are logged, and processing still continues when data is present.
        /// </summary>
        public void UpdatePrizePoolWithQuery(QueryResponse query)
        {
            if (query != null && query.errors != null && query.errors.Length > 0)
            {
                foreach (QueryError error in query.errors)
                {
                    if (error.message != null)
                    {
                        Debug.LogError("ERROR: " + error.message);
                    }
                }
            }

            if (query == null || query.data == null)
            {
                Debug.LogError("No Prize Pool query reply received");
                return;
            }

            // Each recorded RandomWin removes its prize from the pool. List.Remove drops one
            // occurrence, so a prize string listed twice loses one copy per recorded win.
            RandomWin[] wins = query.data.randomWinChances;

            if (wins == null || wins.Length == 0)
            {
                // Not usually a problem
                return;
            }

            if (this.prizePool == null)
            {
                Debug.LogError("No prize pool for competition");
                return;
            }

            // Every win date is collected, including wins whose prize is no longer in the pool, so
            // the competition's limits count all recorded wins. The cast expects the daily-limit
            // competition that LoadCompetition pairs with a prize list.
            System.Collections.Generic.List<DateTime> winDates = new System.Collections.Generic.List<DateTime>();

            for (int i = 0; i < wins.Length; i++)
            {
                if (prizePool.prizes.Contains(wins[i].prize))
                {
                    Debug.Log("Removing prize from pool: " + wins[i].prize);
                    prizePool.prizes.Remove(wins[i].prize);
                }

                winDates.Add(wins[i].createdOn);
            }

            (currentCompetition as CompetitionRandomChanceDailyLimit).SetAllWins(winDates);
        }

        /// <summary>
        /// Generic competitions all share one fixed prize string. Otherwise the next shuffled prize
        /// is consumed, or an empty string is returned once the pool runs out.
        /// </summary>
        public string GetPrize()
        {
            if (currentCompetition.GenericPrize())
            {
                return "Random#0";
            }
            return prizePool.GetPrize();
        }

        /// <summary>
        /// Simulates 10000 qualifying games through DidScoreWin, so it also advances the live
        /// competition's streak and win count. smallestGap starts at 100 and stays there when no
        /// two wins are closer. largestGap is measured at each miss as the distance back to the
        /// last win.
        /// </summary>
        void TestCompetitionRates()
        {
            int winCount = 0;
            int missedCount = 0;
            int largestGap = 0;
            int smallestGap = 100;
            int lastWinIndex = -1;

            Debug.Log("Testing competition with 10000 rounds");

            for (int i = 0; i < 10000; i++)
            {
                if (DidScoreWin(500, 500, 70.0f))
                {
                    winCount++;

                    if (lastWinIndex >= 0)
                    {
                        int gap = i - lastWinIndex;
                        if (gap < smallestGap)
                        {
                            smallestGap = gap;
                        }
                    }
                    lastWinIndex = i;
                }
                else
                {
                    missedCount++;

                    if (lastWinIndex >= 0)
                    {
                        int gap = i - lastWinIndex;
                        if(gap > largestGap)
                        {
                            largestGap = gap;
                        }
                    }                    
                }
            }

            Debug.Log("After 10000 rounds, wins: " + winCount + ", no wins: " + missedCount + ". Win chance: " + (((float)winCount) / 10000.0f).ToString("0.00000"));
            Debug.Log("Shortest gap in wins: " + smallestGap + ". Longest gap with no win: " + largestGap);
        }

        /// <summary>
        /// canWin lets callers block winning without unloading the competition.
        /// </summary>
        public bool DidScoreWin(int stars, int meters, float playTime)
        {
            if (currentCompetition == null)
            {
                return false;
            }

            if(!competitionRunning)
            {
                return false;
            }

            if (!canWin)
            {
                Debug.Log("Not eligible for win");
                return false;
            }

            return currentCompetition.DidScoreWin(stars, meters, playTime);
        }

        /// <summary>
        /// With no competition loaded, prizes are treated as generic.
        /// </summary>
        public bool GenericPrizes()
        {
            if (currentCompetition == null)
            {
                return true;
            }

            return currentCompetition.GenericPrize();
        }
    }
}
