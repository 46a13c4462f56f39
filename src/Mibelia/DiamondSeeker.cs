/*
 * Achievement passed once pointsWithoutMiss reaches 10 while the player is in the Walk or Stairs
 * game.
 */
using UnityEngine;

namespace Mibelia {
public class DiamondSeeker : Achievement
{
    const int targetAmount = 10;

    ScoreController scoreController;

    public override bool Check() {
        // Controller, icon and name are set lazily on the first call that finds a controller.
        if (!scoreController) {
            scoreController = FindObjectOfType<ScoreController>();
            icon = Resources.Load<Sprite>("achievement_2");
            name = "A_STAR_NOMISS_TEN";
        }

        // Recomputed on each call, so it can return false again if the streak or the game changes.
        if (scoreController) {
            achieved = (scoreController.pointsWithoutMiss >= targetAmount && 
            (
                scoreController.playerController.game == Game.Walk 
                || scoreController.playerController.game == Game.Stairs
            )
            );
        }
        
        return achieved;
    }
}
}
