/*
 * Holds the counters and timestamps of one play period and combines two periods into a new total
 * with +. CompareTo orders entries by playtime for sorting, while ScorePlayDataComparer orders
 * them by score. GameSave keeps three of these, each created through
 * SaveController.CreatePlayData.
 */
using System;
using Mibelia;

namespace Mibelia
{
    /// <summary>
    /// Serializable playdata class containing all the information for a singular session or overall data.
    /// </summary>
    [System.Serializable]
    public class PlayData : IComparable
    {
        public int currency = 0;
        public float playtime = 0.0f;
        public int squats = 0;
        public float squatsQuality = 0.0f;
        public int obstaclesHit = 0;
        public int steps = 0;
        public DateTime lastPlayedDate = DateTime.MinValue;
        public DateTime lastTimeBoost = DateTime.MinValue;
        public int difficulty = 1;
        public int questionsAnswered = 0;
        public int correctAnswers = 0;
        public int paddles = 0;
        public bool completeGame = false;
        public float parTime = 0;
        public int meters = 0;
        public int score = 0;
        public string scoreType = "";

        /// <summary>
        /// Used for sorting by length of play time.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null argument sorts before this one. A non-null argument must be a PlayData: the
            // as cast yields null otherwise, and reading its playtime then throws.
            if (obj == null) return 1;

            PlayData otherData = obj as PlayData;
            // Ascending by playtime: this at 30.5 against 12.0 returns 1.
            if (this.playtime == otherData.playtime)
            {
                return 0;
            }
            else if (this.playtime > otherData.playtime)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Easy sum operation between two PlayData objects
        /// </summary>
        /// <param name="playDataA"></param>
        /// <param name="playDataB"></param>
        /// <returns></returns>
        public static PlayData operator +(PlayData playDataA, PlayData playDataB)
        {
            // Both operands must be non-null; neither is modified, and the sum is a new object.
            PlayData playdata = new PlayData();

            playdata.currency = playDataA.currency + playDataB.currency;
            playdata.playtime = playDataA.playtime + playDataB.playtime;
            playdata.squats = playDataA.squats + playDataB.squats;
            playdata.obstaclesHit = playDataA.obstaclesHit + playDataB.obstaclesHit;
            // Difficulty is summed like the counters, so 2 plus 3 gives 5.
            playdata.difficulty = playDataA.difficulty + playDataB.difficulty;
            playdata.steps = playDataA.steps + playDataB.steps;
            playdata.questionsAnswered = playDataA.questionsAnswered + playDataB.questionsAnswered;
            playdata.correctAnswers = playDataA.correctAnswers + playDataB.correctAnswers;
            playdata.paddles = playDataA.paddles + playDataB.paddles;
            // Equivalent to A && B: the result is true only when both were complete games.
            playdata.completeGame = playDataA.completeGame ? playDataB.completeGame : playDataA.completeGame;
            playdata.parTime = playDataA.parTime + playDataB.parTime;
            playdata.meters = playDataA.meters + playDataB.meters;
            playdata.score = playDataA.score + playDataB.score;
            // scoreType is taken from the right-hand operand only.
            playdata.scoreType = playDataB.scoreType;

            //Weighted average for squat quality.
            int squatsSum = playdata.squats;
            int squatsA = playDataA.squats;
            int squatsB = playDataB.squats;
            float qualityAverage = 0.0f;
            if (squatsSum != 0)
            {
                // Each quality is weighted by its share of the squats. For 10 squats at 0.8 and 30
                // at 0.4 the total is 40, which gives 0.25 × 0.8 + 0.75 × 0.4 = 0.5. With no
                // squats on either side the quality stays 0 instead of dividing by zero.
                qualityAverage = (float)squatsA / squatsSum * playDataA.squatsQuality + (float)squatsB / squatsSum * playDataB.squatsQuality;
            }

            playdata.squatsQuality = qualityAverage;

            //Most recent date is one of them.
            if (DateTime.Compare(playDataA.lastPlayedDate, playDataB.lastPlayedDate) > 0)
            {
                // The later lastPlayedDate wins; when A is earlier or the two are equal, B's value
                // is taken.
                playdata.lastPlayedDate = playDataA.lastPlayedDate;
            }
            else
            {
                playdata.lastPlayedDate = playDataB.lastPlayedDate;
            }

            // Same rule for lastTimeBoost: the later of the two, and B's value on a tie.
            if (DateTime.Compare(playDataA.lastTimeBoost, playDataB.lastTimeBoost) > 0)
            {
                playdata.lastTimeBoost = playDataA.lastTimeBoost;
            }
            else
            {
                playdata.lastTimeBoost = playDataB.lastTimeBoost;
            }

            return playdata;
        }
    }
}
