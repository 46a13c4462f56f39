/*
 * An achievement reached when points meet the target (25 by default, or the constructor value)
 * while the player's game is Walk or Stairs. It is reassigned on every Check, so it can turn false
 * again.
 */
using UnityEngine;

namespace Mibelia
{
    public class StarsAmount : Achievement
    {
        private readonly int targetAmount;

        private ScoreController scoreController;

        public StarsAmount()
        {
            targetAmount = 25;
        }

        public StarsAmount(int target)
        {
            targetAmount = target;
        }

        public override bool Check()
        {
            if (!scoreController)
            {
                scoreController = FindObjectOfType<ScoreController>();

                icon = Resources.Load<Sprite>("achievement_2");
                // The name carries the target, so the default gives A_STAR_25.
                name = "A_STAR_" + targetAmount.ToString();
            }

            if (scoreController)
            {
                achieved = scoreController.points >= targetAmount && (scoreController.playerController.game == Game.Walk || scoreController.playerController.game == Game.Stairs);
            }
            return achieved;
        }
    }
}
