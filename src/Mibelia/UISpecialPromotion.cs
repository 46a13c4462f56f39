/*
 * Holds references for a promotion panel and a time window; ShowNow is true only while the current
 * UTC time lies strictly between visibleStart and visibleEnd, so both endpoints count as outside.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UISpecialPromotion : MonoBehaviour
    {
        public Image promoImage;
        public Text titleText;
        public Text bodyText;

        public System.DateTime visibleStart = new System.DateTime(2020, 11, 27);
        public System.DateTime visibleEnd = new System.DateTime(2020, 12, 10);

        public bool ShowNow()
        {
            if (System.DateTime.UtcNow > visibleStart && System.DateTime.UtcNow < visibleEnd)
            {
                return true;
            }
            return false;
        }
    }
}
