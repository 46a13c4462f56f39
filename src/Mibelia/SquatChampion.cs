/*
 * Final squat level: passed when the latest 8 squats took under 15 seconds, once the total is at
 * least 8 beyond startAmount. It grants a 30 second boost and has no next level.
 */
using UnityEngine;

namespace Mibelia {
public class SquatChampion : Achievement
{
    public int startAmount = 99;

    private readonly float rewardBoostDuration = 30f;

    const int measureAmount = 8;
    const float timeFrame = 15f;

    ScoreController scoreController;

    public override bool Check() {
        if (!scoreController) {
            scoreController = FindObjectOfType<ScoreController>();
            icon = Resources.LoadAll<Sprite>("UI_icons_01")[4];
            name = "A_SQUATS2";
        }

        // With the default startAmount of 99 the interval is only measured from 107 squats on.
        if (scoreController && scoreController.squats >= measureAmount + startAmount) {
            float time = scoreController.GetIntervalForLatestSquats(measureAmount);

            if (time > 0 && time < timeFrame) {
                achieved = true;
                scoreController.AchievementRewardBoost(rewardBoostDuration);
            }
        }

        return achieved;
    }

    public override Achievement GetNextLevel()
    {
        return null;
    }
}
}
