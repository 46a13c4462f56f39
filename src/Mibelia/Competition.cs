/*
 * Defines the win rules for prize competitions. The base Competition never awards a win.
 * CompetitionRandomChance rolls a growing chance once a score clears fixed thresholds.
 * CompetitionRandomChanceDailyLimit adds a date window, a weekday check and a win budget worked
 * out from past win dates given through SetAllWins. Each DidScoreWin call that passes the
 * thresholds changes the instance's streak counter, so it should be called once per finished game.
 * PrizePool hands out prize strings from the front of its list.
 */
using PriteFen;
using System;
using UnityEngine;

namespace Mibelia
{
    [System.Serializable]
    public class Competition
    {
        public string name;

        /// <summary>
        /// Base rule for an unconfigured competition: no score ever wins and no generic prize is
        /// offered.
        /// </summary>
        public virtual bool DidScoreWin(int stars, int meters, float playTime)
        {
            return false;
        }

        public virtual bool GenericPrize()
        {
            return false;
        }
    }

    [System.Serializable]
    public class CompetitionRandomChance : Competition
    {
        readonly float winChance;
        readonly int gamesBetweenWins;

        /// <summary>
        /// Counts games that passed the score thresholds but did not win since the last win. Games
        /// rejected by the thresholds return early and leave it unchanged.
        /// </summary>
        int gamesAfterLatestWin;

        int minStars;
        int minMeters;
        float minTime;

        readonly bool genericPrize;

        public CompetitionRandomChance()
        {
            name = "Random Chance";

            minStars = 100;
            minMeters = 150;
            minTime = 30.0f;

            winChance = 0.25f;
            gamesBetweenWins = 0;
            gamesAfterLatestWin = 0;
            genericPrize = true;
        }

        public override bool GenericPrize()
        {
            return genericPrize;
        }

        public override bool DidScoreWin(int stars, int meters, float playTime)
        {
            // All three thresholds must be met, and each failure returns false before the streak
            // counter is touched.
            if (stars < minStars)
            {
                Debug.Log("Score too low");
                return false;
            }
            if (meters < minMeters)
            {
                Debug.Log("Score too low");
                return false;
            }
            if (playTime < minTime)
            {
                Debug.Log("Score too low");
                return false;
            }

            bool won = false;

            // With gamesBetweenWins at 0, every call is eligible. After more than two losing games
            // the chance grows by 0.2 per game: at 3 losses it is 0.25 × 1.6 = 0.4, and from 15
            // losses on 0.25 × 4.0 reaches 1.0 after clamping.
            if (gamesAfterLatestWin >= gamesBetweenWins)
            {
                float multi = 1.0f;
                if(gamesAfterLatestWin > 2)
                {
                    multi = 1.0f + (gamesAfterLatestWin * 0.2f);
                }

                won = UnityEngine.Random.value < Mathf.Clamp01(winChance * multi);
            }

            if (won)
            {
                this.gamesAfterLatestWin = 0;
            }
            else
            {
                this.gamesAfterLatestWin++;
            }

            return won;
        }
    }

    [System.Serializable]
    public class CompetitionRandomChanceDailyLimit : Competition
    {
        readonly float winChance;
        readonly int gamesBetweenWins;
        /// <summary>
        /// Neither constructor assigns this field, so it holds false, and both DidScoreWin and
        /// UnusedWins treat Saturday and Sunday as closed days.
        /// </summary>
        readonly bool winsOnWeekend;

        /// <summary>
        /// Creation times of recorded wins, supplied by SetAllWins and held by reference. Null
        /// counts as no wins.
        /// </summary>
        System.Collections.Generic.List<DateTime> allWins;
        readonly DateTime startDate;
        readonly DateTime endDate;

        int gamesAfterLatestWin;
        int winAmount;
        int maxWins;
        int maxWinsPerDay;

        int minStars;
        int minMeters;
        float minTime;

        /// <summary>
        /// This form leaves startDate and endDate at DateTime.MinValue, so its DidScoreWin finds
        /// every call outside the date window.
        /// </summary>
        public CompetitionRandomChanceDailyLimit()
        {
            name = "Random Chance With Limit";

            minStars = 100;
            minMeters = 150;
            minTime = 30.0f;

            winChance = 0.25f;
            gamesBetweenWins = 1;
            winAmount = 0;
            maxWins = 100;
            maxWinsPerDay = 1;
        }

        /// <summary>
        /// winChance is clamped to 0..1. The total cap and the per-day cap are fixed at 10000 and
        /// 20 whatever the arguments are.
        /// </summary>
        public CompetitionRandomChanceDailyLimit(int minStars, int minMeters, float minTime, float winChance, int gamesBetweenWins, DateTime start, DateTime end)
        {
            name = "Random Chance With Limit";

            this.minStars = minStars;
            this.minMeters = minMeters;
            this.minTime = minTime;

            this.winChance = Mathf.Clamp01(winChance); ;
            this.gamesBetweenWins = gamesBetweenWins;
            winAmount = 0;
            maxWins = 10000;
            maxWinsPerDay = 20;
            startDate = start;
            endDate = end;
        }

        /// <summary>
        /// Seeds the total win count that DidScoreWin compares with maxWins.
        /// </summary>
        public void SetWinAmount(int currentWins)
        {
            winAmount = currentWins;
        }

        public void SetAllWins(System.Collections.Generic.List<DateTime> wins)
        {
            allWins = wins;
        }

        /// <summary>
        /// Counts stored wins whose year, month and day match the current UTC date. The stored
        /// values are compared field by field, without converting their Kind.
        /// </summary>
        int WinsToday()
        {
            if(allWins == null || allWins.Count == 0)
            {
                return 0;
            }

            int count = 0;

            for (int i = 0; i < allWins.Count; i++)
            {
                if (allWins[i].Day == DateTime.UtcNow.Day && allWins[i].Month == DateTime.UtcNow.Month && allWins[i].Year == DateTime.UtcNow.Year)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the win budget left so far. Each open day from startDate through today, in the
        /// current local year, earns maxWinsPerDay, and every recorded win is subtracted. Example:
        /// start on a Monday, today is the Wednesday of that week, 20 wins per day and 5 recorded
        /// wins give 3 × 20 − 5 = 55. Days in earlier years are stepped over without counting, and
        /// the 10000-step guard ends the walk when today is never reached. The result can be
        /// negative.
        /// </summary>
        public int UnusedWins()
        {
            int winsUsedAlready = 0;

            if (allWins != null)
            {
                winsUsedAlready = allWins.Count;
            }

            int maxWinsPossible = 0;
            
            int loops = 0;

            DateTime temp = startDate;
            DateTime now = DateTime.Now;

            while (loops < 10000)
            {
                loops++;

                if (!winsOnWeekend)
                {
                    if (temp.DayOfWeek == DayOfWeek.Saturday || temp.DayOfWeek == DayOfWeek.Sunday)
                    {
                        temp = temp.AddDays(1);
                        continue;
                    }
                }

                if(temp.Year == now.Year)
                {
                    if(temp.DayOfYear > now.DayOfYear)
                    {
                        break;
                    }
                    else
                    {
                        maxWinsPossible++;
                    }
                }

                temp = temp.AddDays(1);
            }

            int max = maxWinsPossible * maxWinsPerDay;

            return max - winsUsedAlready;
        }

        /// <summary>
        /// Checks run in this order: UTC time inside start..end, then the local weekday, then the
        /// three score thresholds. Any failure returns false without advancing the streak.
        /// </summary>
        public override bool DidScoreWin(int stars, int meters, float playTime)
        {
            if(DateTime.UtcNow < startDate || DateTime.UtcNow > endDate)
            {
                Debug.Log("Competition not running on this time");
                return false;
            }

            if (!winsOnWeekend)
            {
                if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                {
                    Debug.Log("No wins on weekend");
                    return false;
                }
            }

            if (stars < minStars)
            {
                Debug.Log("Score too low");
                return false;
            }
            if (meters < minMeters)
            {
                Debug.Log("Score too low");
                return false;
            }
            if(playTime < minTime)
            {
                Debug.Log("Score too low");
                return false;
            }

            bool won = false;

            // Eligible only after gamesBetweenWins losing games and while winAmount is below
            // maxWins. The multiplier stays 1 up to 10 losses, then becomes (losses − 10) × 2,
            // which is 2 at 11 and 4 at 12. It is then scaled by unused wins + 1, so 0.25 × 2 × 4
            // = 2 clamps to 1 at 11 losses with 3 unused wins.
            if (gamesAfterLatestWin >= gamesBetweenWins && winAmount < maxWins)
            {
                float winMultiplier = 1.0f;

                if(gamesAfterLatestWin > 10)
                {
                    winMultiplier = (gamesAfterLatestWin - 10) * 2.0f;
                }
            
                if (UnusedWins() > 0)
                {
                    winMultiplier *= UnusedWins() + 1;
                }

                // Reaching today's limit blocks a win only when no unused budget carries over from
                // earlier days. A maxWinsPerDay of 0 or less skips the daily check entirely.
                if (maxWinsPerDay > 0)
                {
                    if(WinsToday() >= maxWinsPerDay)
                    {
                        if(UnusedWins() > 0)
                        {
                            won = UnityEngine.Random.value < Mathf.Clamp01(winChance * winMultiplier);
                        }
                        else
                        {
                            Debug.Log("No more wins today");
                            won = false;
                        }
                    }
                    else
                    {
                        won = UnityEngine.Random.value < Mathf.Clamp01(winChance * winMultiplier);
                    }
                }
                else
                {
                    won = UnityEngine.Random.value < Mathf.Clamp01(winChance * winMultiplier);
                }
            }

            // A win resets the streak and counts toward maxWins. Its date is not added to allWins
            // here, so WinsToday and UnusedWins only see it after SetAllWins is called again.
            if (won)
            {
                this.winAmount++;
                this.gamesAfterLatestWin = 0;
            }
            else
            {
                this.gamesAfterLatestWin++;
            }

            return won;
        }

        /// <summary>
        /// Both dates use the current culture's default DateTime format.
        /// </summary>
        public string ActiveDates()
        {
            return String.Format("Competition start: {0}. Competition end: {1}", startDate, endDate);
        }
    }

    //Client config/message to server
    [System.Serializable]
    public class PrizeData
    {
        public string competitionName;
        public int location;
        public string prize;
        public int totem;
        public string userIdentifier;
    }

    [System.Serializable]
    public class PrizePool
    {
        public System.Collections.Generic.List<string> prizes;

        public void RemoveUsedPrizes(System.Collections.Generic.List<string> usedPrizes)
        {

        }

        /// <summary>
        /// Takes the first remaining prize and removes it, so each entry is handed out once. A null
        /// or empty list yields an empty string. The order is whatever the list was filled with,
        /// and LoadCompetition shuffles it.
        /// </summary>
        public string GetPrize()
        {
            if (this.prizes == null || this.prizes.Count == 0)
            {
                return "";
            }

            string prize = this.prizes[0];
            this.prizes.RemoveAt(0);

            return prize;
        }
    }
}
