/*
 * Records a pain rating picked with the mouse into MibevikData, as the before or after value
 * depending on selectingBeforePain, then runs the callback set through SetSelectAction.
 */
using System;
using UnityEngine;

namespace Mibelia
{
    public class UIMousePainScale : MonoBehaviour
    {
        public Action selectAction;

        public bool selectingBeforePain = true;

        public void SetSelectAction(Action selectAction)
        {
            this.selectAction = selectAction;
        }

        private void OnEnable()
        {
            Cursor.visible = true;
        }

        public void SelectPainLevel(int pain)
        {
            if (selectingBeforePain)
            {
                MibevikData.Instance.painBefore = pain;
                MibevikData.Instance.AddResult("PainBefore", pain);
            }
            else
            {
                MibevikData.Instance.painAfter = pain;
                MibevikData.Instance.AddResult("PainAfter", pain);
            }

            selectAction?.Invoke();
            // Cleared after use, so the callback runs once per SetSelectAction; later picks are
            // still recorded.
            selectAction = null;
        }
    }
}
