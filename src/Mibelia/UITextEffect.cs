/*
 * Animator effect whose Animate fires the "Bounce" trigger on the inherited animator, and does
 * nothing when none is assigned.
 */
using UnityEngine;

namespace Mibelia
{
    public class UITextEffect : UIAnimatorEffect
    {

        void Start()
        {
            base.Start();
        }

        public override void Animate()
        {
            if (!effectAnimator)
            {
                return;
            }
            effectAnimator.SetTrigger("Bounce");
        }
        
    }
}
