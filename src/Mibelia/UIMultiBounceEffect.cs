using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Mibelia
{
    // This class is used to show a bounce animation on a UI object
    public class UIMultiBounceEffect : UIAnimatorEffect
    {
        /// <summary>
        /// Calls the base Start explicitly so the base setup still runs.
        /// </summary>
        void Start()
        {
            base.Start();
        }

        public override void Animate()
        {
            // Does nothing if no animator is assigned.
            if (!effectAnimator)
            {
                return;
            }

            effectAnimator.SetTrigger("Bounce");
        }
    }
}
