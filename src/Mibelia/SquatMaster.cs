/*
 * An achievement reached once the total squats reach startAmount + 8 and the latest eight squats
 * span more than 0 and under 20 seconds; it then grants a two-second reward boost. The first Check
 * looks up ScoreController and sets the icon and name. GetNextLevel returns a SquatChampion
 * starting from the current squat count, and IsLowerLevelOf is true only for SquatChampion.
 */
using UnityEngine;

namespace Mibelia
{
    public class SquatMaster : Achievement
    {
        public int startAmount = 99;

        private const int measureAmount = 8;

        private const float timeFrame = 20f;

        private readonly float rewardBoostDuration = 2f;

        private ScoreController scoreController;

        public override bool Check()
        {
            if (!scoreController)
            {
                scoreController = FindObjectOfType<ScoreController>();

                icon = Resources.LoadAll<Sprite>("UI_icons_01")[4];
                name = "A_SQUATS1";
            }

            // With the default startAmount of 99, at least 107 squats are needed before the
            // interval is checked.
            if (scoreController && scoreController.squats >= measureAmount + startAmount)
            {
                float interval = scoreController.GetIntervalForLatestSquats(measureAmount);
                if (interval > 0 && interval < timeFrame)
                {
                    achieved = true;
                    scoreController.AchievementRewardBoost(rewardBoostDuration);
                }
            }

            return achieved;
        }

        public override Achievement GetNextLevel()
        {
            SquatChampion squatChamp = new SquatChampion();
            // This relies on Check having already found scoreController.
            squatChamp.startAmount = scoreController.squats;
            return squatChamp;
        }

        public override bool IsLowerLevelOf(Achievement achievement)
        {
            if (achievement.GetType() == typeof(SquatChampion)) return true;

            return false;
        }
    }
}
