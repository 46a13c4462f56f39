/*
 * Each frame, also in edit mode, turns this object about its parent's up axis toward the main
 * camera, keeping a fixed 90° tilt about X.
 */
using UnityEngine;

namespace Mibelia
{
	[ExecuteInEditMode]
	public class Billboard : MonoBehaviour
	{
		private void Start()
		{

		}

		private void Update()
		{
			Camera c = Camera.main;
			if (c == null)
			{
				return;
			}

			float angle = Vector3.SignedAngle(transform.parent.forward, c.transform.position - transform.parent.position, transform.parent.up);
			transform.localRotation = Quaternion.Euler(90, 0, -angle);
		}
	}
}
