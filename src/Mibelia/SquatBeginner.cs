/*
 * Achievement passed when the latest 6 squats took less than 30 seconds. It gives a 1 second
 * reward boost and leads to a SquatMaster level counted from the current squat total. It counts as
 * a lower level of SquatMaster.
 */
using UnityEngine;

namespace Mibelia {
public class SquatBeginner : Achievement
{
    private readonly float rewardBoostDuration = 1f;

    const int measureAmount = 6;
    const float timeFrame = 30f;

    ScoreController scoreController;

    public override bool Check() {
        if (!scoreController) {
            scoreController = FindObjectOfType<ScoreController>();
            icon = Resources.LoadAll<Sprite>("UI_icons_01")[4];
            name = "A_SQUATS0";
        }

        if (scoreController) {
            float time = scoreController.GetIntervalForLatestSquats(measureAmount);

            // A non-positive interval never passes, and once set, achieved is not cleared here.
            if (time > 0 && time < timeFrame) {
                achieved = true;
                scoreController.AchievementRewardBoost(rewardBoostDuration);
            }
        }

        return achieved;
    }

    /// <summary>
    /// Called after Check passed, so scoreController is set; startAmount is the squat count at that
    /// moment.
    /// </summary>
    public override Achievement GetNextLevel() {
        return new SquatMaster { startAmount = scoreController.squats };
    }

    public override bool IsLowerLevelOf(Achievement achievement) {
        if (achievement.GetType() == typeof(SquatMaster)) {
            return true;
        }

        return false;
    }
}
}
