/*
 * One second of real time after start, destroys the parent object of every collider tagged
 * ObstaclePass within a 4-unit sphere around this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
	public class Bench : MonoBehaviour
	{
		public Transform sitPoint;
		public bool askQuestion = false;

		private void Start()
		{
			StartCoroutine(DestroyObstaclesDelayed(1));
		}

		private void Update()
		{

		}

		private IEnumerator DestroyObstaclesDelayed(float delay)
		{
			yield return new WaitForSecondsRealtime(delay);

			var colliders = Physics.OverlapSphere(transform.position, 4);

			foreach (Collider c in colliders)
			{
				if (c.tag == "ObstaclePass")
				{
					// Each matching collider must have a parent transform.
					Destroy(c.transform.parent.gameObject);
				}
			}
		}
	}

}
