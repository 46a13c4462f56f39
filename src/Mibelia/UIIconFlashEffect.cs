/*
 * Plays a Flash trigger on the animator inherited from UIAnimatorEffect. While layer 0 is in the
 * iconflash state, it forces the icon's colour to imageColor every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
	public class UIIconFlashEffect : UIAnimatorEffect
	{
		private readonly string flashStateName = "iconflash";

		public Color imageColor = Color.white;

		private Image iconImage;

		void Start()
		{
			base.Start();
			iconImage = GetComponent<Image>();
		}

		void Update()
		{
			if(!iconImage)
			{
				return;
			}

			if(effectAnimator.GetCurrentAnimatorStateInfo(0).IsName(flashStateName))
			{
				iconImage.color = imageColor;
			}
		}

		public override void Animate()
		{
			if(!effectAnimator)
			{
				return;
			}

			effectAnimator.SetTrigger("Flash");
		}
	}
}
