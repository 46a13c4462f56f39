/*
 * Scales its object from 0 to 1 over growDuration each time it is enabled. It then holds the full
 * size for stayTime. If shrinkAfterStay is set, it shrinks back over growDuration and deactivates
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIGrowOnEnable : MonoBehaviour
	{
		public float growDuration = 0.1f;
		public float stayTime = 1f;
		public bool shrinkAfterStay = true;

		private bool growing = false;
		private bool staying = false;
		private bool shrinking = false;

		private float timer;

		void Update()
		{
			if(growing)
			{
				timer += Time.deltaTime;
				float scale = timer / growDuration;

				if(scale > 1f)
				{
					scale = 1f;
					growing = false;
					staying = true;
					timer = 0;
				}

				transform.localScale = new Vector3(scale, scale, scale);
			}
			else if(staying)
			{
				timer += Time.deltaTime;

				// Without shrinkAfterStay the object stays at full size until something else
				// disables it; with the defaults, the whole show lasts about 1.2 s.
				if(timer > stayTime && shrinkAfterStay)
				{
					staying = false;
					shrinking = true;
					timer = 0;
				}
			}
			else if(shrinking)
			{
				timer += Time.deltaTime;

				float scale = 1f - (timer / growDuration);

				if(scale < 0)
				{
					transform.localScale = Vector3.zero;
					shrinking = false;
					timer = 0;
					gameObject.SetActive(false);
				}
				else
				{
					transform.localScale = new Vector3(scale, scale, scale);
				}
			}
		}

		public void OnEnable()
		{
			transform.localScale = Vector3.zero;
			timer = 0;
			growing = true;
			staying = false;
			shrinking = false;
		}
	}
}
