/*
 * Achievement passed when surfDodgesWithoutFailure reaches a target count in the Walk or Stairs
 * game; the controller registers it at 6 and 12.
 */
using UnityEngine;

namespace Mibelia {
public class PaddleDodgeAmount : Achievement
{
    readonly int targetAmount;

    ScoreController scoreController;

    /// <summary>
    /// Without an argument the target is 6.
    /// </summary>
    public PaddleDodgeAmount() {
        targetAmount = 6;
    }

    public PaddleDodgeAmount(int target) {
        targetAmount = target;
    }

    public override bool Check() {
        if (!scoreController) {
            scoreController = FindObjectOfType<ScoreController>();
            icon = Resources.Load<Sprite>("achievement_2");
            // The name carries the target, e.g. 12 gives A_LEAN_DODGE_12, so each level has its
            // own localization key.
            name = "A_LEAN_DODGE_" + targetAmount.ToString();
        }

        if (scoreController) {
            // Recomputed each call, so it can fall back to false when the streak resets.
            achieved = (scoreController.surfDodgesWithoutFailure >= targetAmount && 
            (
                scoreController.playerController.game == Game.Walk 
                || scoreController.playerController.game == Game.Stairs
            ));
        }
        
        return achieved;
    }
}
}
