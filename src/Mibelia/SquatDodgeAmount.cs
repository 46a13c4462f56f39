/*
 * Achievement passed when squatDodgesWithoutFailure reaches a target count in the Walk or Stairs
 * game; the controller registers it at 6 and 12.
 */
using UnityEngine;

namespace Mibelia {
public class SquatDodgeAmount : Achievement
{
    readonly int targetAmount;

    ScoreController scoreController;

    public SquatDodgeAmount() {
        targetAmount = 6;
    }

    public SquatDodgeAmount(int target) {
        targetAmount = target;
    }

    public override bool Check() {
        if (!scoreController) {
            scoreController = FindObjectOfType<ScoreController>();
            icon = Resources.Load<Sprite>("achievement_2");
            // The name includes the target, e.g. A_SQUAT_DODGE_6, giving each level its own key.
            name = "A_SQUAT_DODGE_" + targetAmount.ToString();
        }

        if (scoreController) {
            // Recomputed each call, so it can fall back to false if the streak resets.
            achieved = (scoreController.squatDodgesWithoutFailure >= targetAmount && 
            (
                scoreController.playerController.game == Game.Walk 
                || scoreController.playerController.game == Game.Stairs
            ));
        }
        
        return achieved;
    }
}
}
