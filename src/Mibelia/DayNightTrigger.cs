/*
 * When a collider whose ancestor holds a PlayerController enters, toggles night for duration and
 * disables this collider so it fires only once.
 */
using UnityEngine;

namespace Mibelia
{
	public class DayNightTrigger : MonoBehaviour
	{
		public float duration = 5f;

		private void OnTriggerEnter(Collider other)
		{
			//Find player controller
			PlayerController p = null;
			// The search starts at the parent, so the entering collider's own object is skipped.
			Transform transform = other.transform.parent;
			while (transform)
			{
				p = transform.GetComponent<PlayerController>();
				if (p != null)
				{
					break;
				}
				transform = transform.parent;
			}
			if (p == null)
			{
				return;
			}

			EnvironmentController.instance?.ToggleNight(duration);
			GetComponent<Collider>().enabled = false;
		}
	}
}
