using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// A quest checks the current score and, on success, reports to the ScoreController and marks
    /// itself completed.
    /// </summary>
    [System.Serializable]
    public abstract class Quest
    {
        public QuestData data;

        protected bool completed = false;

        public abstract bool CheckStatus(ScoreController score);

        public virtual bool IsCompleted()
        {
            return completed;
        }

        public virtual void Reset()
        {
            completed = false;
        }

    }

    [System.Serializable]
    public class QuestData
    {
        public string questName;
        public int questId;

        /* Conditions for completing the quest */
        public int starsRequired; // Total num of starts the user collect 
        public int starsMissedAtEndAllowed; // Allowed number of starts to be missed at the end of a game
        public int metersRequired; // Meters travelled 
        public int segmentsRequired; // Number of segments the user passed in total

        public float timeToFirstHitRequired; // The user must play for at least X seconds before being hit by any obstacle
        public float timeToSecondHitRequired; // The user must play for at least X seconds between the first and the second hit
        public float timeToGameOverRequired; // The user must play for at least X seconds before beign hit twice

        // Number of time the user passed an obstacle of a certain game mode
        public int totalObstaclesPassed;
        public int squatObstaclesPassed;
        public int surfObstaclesPassed;

        public float timeToCompleteRequired; // N meters in this number of seconds or less
    }

    /// <summary>
    /// Completion needs both meters and stars together, and only counts in Walk or Stairs.
    /// </summary>
    public class QuestMetersStars : Quest
    {
        public override bool CheckStatus(ScoreController score)
        {
            if(score.metersTravelled >= data.metersRequired && score.points >= data.starsRequired)
            {
                if (score.playerController.game == Game.Walk || score.playerController.game == Game.Stairs)
                {
                    score.OnQuestComplete(data);
                    completed = true;
                    return completed;
                }
            }
            return false;
        }
    }

    public class QuestSurvivalFirstHit : Quest
    {
        public override bool CheckStatus(ScoreController score)
        {
            float elapsedTime = score.GetElapsedTime();
            // A negative hit time for hit 0 is taken to mean no hit yet.
            if (score.GetHitTimeForHit(0) < 0 && elapsedTime > data.timeToFirstHitRequired)
            {
                if (score.playerController.game == Game.Walk || score.playerController.game == Game.Stairs)
                {
                    score.OnQuestComplete(data);
                    completed = true;
                    return completed;
                }
            }
            return false;
        }
    }

    public class QuestObstaclePass : Quest
    {
        public override bool CheckStatus(ScoreController score)
        {
            // && binds tighter than ||, so any one positive target that has been reached is
            // enough. A target of 0 switches that kind off.
            if (data.totalObstaclesPassed > 0 && score.obstaclesPassed >= data.totalObstaclesPassed || (
                data.squatObstaclesPassed > 0 && score.obstaclesPassedSquat >= data.squatObstaclesPassed ||
                data.surfObstaclesPassed > 0 && score.obstaclesPassedSurf >= data.surfObstaclesPassed))
            {
                if (score.playerController.game == Game.Walk || score.playerController.game == Game.Stairs)
                {
                    score.OnQuestComplete(data);
                    completed = true;
                    return completed;
                }
            }
            return false;
        }
    }

    public class QuestRunInSeconds : Quest
    {
        public override bool CheckStatus(ScoreController score)
        {
            if (score.RunCompletedInSeconds(data.metersRequired, data.timeToCompleteRequired))
            {
                if (score.playerController.game == Game.Walk || score.playerController.game == Game.Stairs)
                {
                    score.OnQuestComplete(data);
                    completed = true;
                    return completed;
                }
            }
            return false;
        }
    }
    public class QuestContinuousRiver : Quest
    {
        public override bool CheckStatus(ScoreController score)
        {
            // Only counts in the Paddle mode and does not check the current game.
            if (score.GetConsecutiveSegmentsPassedInMode(Game.Paddle) >= data.segmentsRequired)
            {
                score.OnQuestComplete(data);
                completed = true;
                return completed;
            }
            return false;
        }
    }

    public class QuestContinuousRail : Quest
    {
        public override bool CheckStatus(ScoreController score)
        {
            // Only counts in the Squat mode.
            if (score.GetConsecutiveSegmentsPassedInMode(Game.Squat) >= data.segmentsRequired)
            {
                score.OnQuestComplete(data);
                completed = true;
                return completed;
            }
            return false;
        }
    }
}
