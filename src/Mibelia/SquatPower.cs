/*
 * An achievement whose state follows GetPlayerMotionPercent on each Check: it is true at 0.5 or
 * above and false again if the value drops. The first Check looks up ScoreController and sets the
 * icon and name.
 */
using UnityEngine;

namespace Mibelia
{
    public class SquatPower : Achievement
    {
        private const float targetPercent = 0.5f;

        private ScoreController scoreController;

        public override bool Check()
        {
            if (!scoreController)
            {
                scoreController = FindObjectOfType<ScoreController>();

                icon = Resources.LoadAll<Sprite>("UI_icons_01")[4];
                name = "A_SQUATS4";
            }

            if (scoreController)
            {
                achieved = scoreController.GetPlayerMotionPercent() >= targetPercent;
            }

            return achieved;
        }
    }
}
