/*
 * An achievement set once dodgesWithoutFailure reaches 3. Check never clears it, so it stays true
 * after that. The first call looks up ScoreController and sets the icon and name.
 */
using UnityEngine;

namespace Mibelia
{
    public class SuperDodger : Achievement
    {
        private const int dodgeTarget = 3;

        private ScoreController scoreController;

        public override bool Check()
        {
            if (!scoreController)
            {
                scoreController = FindObjectOfType<ScoreController>();

                icon = Resources.Load<Sprite>("UI_icons_dodge");
                name = "A_OBSTACLE0";
            }

            if (scoreController && scoreController.dodgesWithoutFailure >= dodgeTarget)
            {
                achieved = true;
            }
            return achieved;
        }
    }
}
