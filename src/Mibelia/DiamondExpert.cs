/*
 * Achievement passed while the ScoreController's gem collect percentage is at least 0.5.
 */
using UnityEngine;

namespace Mibelia {
public class DiamondExpert : Achievement
{
    const float targetPercent = 0.5f;

    ScoreController scoreController;

    public override bool Check() {
        // Controller, icon and name are set on the first call that finds a controller. Until then
        // they are retried each call and achieved keeps its old value.
        if (!scoreController) {
            scoreController = FindObjectOfType<ScoreController>();
            icon = Resources.Load<Sprite>("achievement_2");
            name = "A_STAR_HALF";
        }

        if (scoreController) {
            achieved = (scoreController.GetGemCollectPercentage() >= targetPercent);
        }
        
        return achieved;
    }
}
}
