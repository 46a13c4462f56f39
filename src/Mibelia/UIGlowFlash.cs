/*
 * Fades an image in over glowAppearTime and out over glowDisappearTime, then deactivates its own
 * object. Enabling it restarts the cycle, and UICoach waits glowAppearTime so that its swaps land
 * at the peak.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIGlowFlash : MonoBehaviour
	{
		public Image glowImage;

		[Header("Timings")]
		public float glowAppearTime = 0.25f;
		public float glowDisappearTime = 0.25f;

		private bool appearing = true;
		private float timer;
		private float alpha;

		void OnEnable()
		{
			if(glowImage == null)
			{
				glowImage = GetComponent<Image>();
			}

			// Resets the cycle on every enable; an object that is already active does not re-run
			// this, so its current flash simply continues.
			timer = 0;
			alpha = 0;
			appearing = true;
			glowImage.color = Color.clear;
		}

		void Update()
		{
			if(!glowImage)
			{
				return;
			}

			if(appearing)
			{
				if(timer < glowAppearTime)
				{
					// Uses scaled Time.deltaTime, so the glow stalls while Time.timeScale is 0.
					timer += Time.deltaTime;
					alpha = timer / glowAppearTime;
					glowImage.color = new Color(1f, 1f, 1f, alpha);
				}
				else
				{
					appearing = false;
					glowImage.color = Color.white;
					timer = 0;
				}
			}
			else
			{
				if(timer < glowDisappearTime)
				{
					timer += Time.deltaTime;
					alpha = 1f - timer / glowDisappearTime;
					glowImage.color = new Color(1f, 1f, 1f, alpha);
				}
				else
				{
					gameObject.SetActive(false);
				}
			}
		}
	}
}
