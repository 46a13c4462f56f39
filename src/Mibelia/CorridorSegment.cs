using UnityEngine;

namespace Mibelia {

	/// <summary>
	/// A straight section of the endless running corridor. Handles reset (can only work in pairs)
	/// </summary>
	public class CorridorSegment : MonoBehaviour {

		public GameObject otherSegment; // both has to be next to another
		private void OnCollisionEnter(Collision collision) {
			if (collision.gameObject.CompareTag("Player")) {
				MoveOtherSegment();
			}
		}

		/// <summary>
		/// Moves a paired corridor behind this one so it can be reused
		/// </summary>
		public void MoveOtherSegment() {
			// A segment is moved only if it is not already above this one, so hitting the same
			// segment again does nothing.
			if (otherSegment && otherSegment.transform.position.y <= transform.position.y) {
				// 25 is taken to be the segment length; segments are stacked along world Y.
				otherSegment.transform.position = new Vector3(transform.position.x, transform.position.y + 25, transform.position.z);
				otherSegment.GetComponent<CorridorSegment>()?.ResetStars();
				otherSegment.GetComponent<CorridorSegment>()?.ResetObstacles();
			}
		}

		/// <summary>
		/// Places itself in the node of a corridor pair
		/// </summary>
		public void ResetSegment() {
			if (otherSegment) {
				// A pair resets into Y 0 and Y 25, depending on whether its partner already holds
				// 0. This uses exact float comparison.
				if (otherSegment.transform.position.y == 0) {
					transform.position = new Vector3(otherSegment.transform.position.x, otherSegment.transform.position.y + 25, otherSegment.transform.position.z);
				}
				else {
					transform.position = new Vector3(transform.position.x, 0, transform.position.z);
				}
			}
		}

		/// <summary>
		/// Replaces collectible stars on the corridor segment
		/// </summary>
		public void ResetStars() {
			FlyWindmillStars flyIn = GetComponentInChildren<FlyWindmillStars>(true);
			if (flyIn) {
				flyIn.ResetStars();
			}
		}

		/// <summary>
		/// Relocates obstacles on the corridor segment
		/// </summary>
		public void ResetObstacles() {
			foreach (Transform child in transform) {
				if (child.CompareTag("Rock")) {
					// Each rock moves to one of three lanes at random. The middle lane is also
					// rotated 90 degrees around Z.
					float[] locations = new float[] { -1.5f, 0f, 1.5f };
					float location = locations[Random.Range(0, locations.Length)];
					child.localPosition = new Vector3(location, child.localPosition.y, child.localPosition.z);
					if (location == 0f) {
						child.localRotation = Quaternion.Euler(0, 0, 90);
					}
					else {
						child.localRotation = Quaternion.identity;
					}
				}
			}
		}
	}
}
