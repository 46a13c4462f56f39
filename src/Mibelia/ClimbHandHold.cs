using UnityEngine;

namespace Mibelia {
	/// <summary>
	/// A handhold that player can grab by colliding with it (hunch down close to). Handholds are linked, and must be taken after lower ones are taken
	/// </summary>
	public class ClimbHandHold : MonoBehaviour {

		private ClimbWall climbWall;

		// Start is called before the first frame update
		void Start() {
			climbWall = GetComponentInParent<ClimbWall>();
		}

		// Update is called once per frame
		void Update() {

		}

		private void OnTriggerEnter(Collider other) {
			// Any collider whose name contains "Hand" counts as a grabbing hand.
			if (other.gameObject.name.IndexOf("Hand") >= 0) {
				climbWall.PlayerGrab(this, other.gameObject);
			}
		}
	}

}
