using UnityEngine;

namespace Mibelia {
	/// <summary>
	/// Handles a wall that the player can climb up by grabbing handholds
	/// </summary>
	public class ClimbWall : MonoBehaviour {

		//false if win UI open
		private bool canClimb = true;

		public GameObject currentHandHold;
		public GameObject currentHand;
		public Transform playerTransform;

		private ClimbHandHold[] handHolds;
		private Vector3 lastPosition = Vector3.zero;

		// Start is called before the first frame update
		void Start() {
			handHolds = GetComponentsInChildren<ClimbHandHold>(true);
		}

		// Update is called once per frame
		void Update() {

			if (!canClimb) {
				return;
			}

			if (currentHandHold != null && playerTransform != null ) {
				if(currentHand != null) {
					// The player moves opposite to how far the gripping hand moved since last
					// frame, so lowering the hand lifts the player by the same world distance.
					Vector3 diff = currentHand.transform.position - lastPosition;
					playerTransform.Translate( -diff, Space.World);
					lastPosition = currentHand.transform.position;
				}
			}
		}

		/// <summary>
		/// Completes the climbing minigame as a win
		/// </summary>
		public void EndClimb() {
			canClimb = false;
			currentHandHold = null;
			currentHand = null;
		}

		/// <summary>
		/// Prepares for a reset, getting stuck in a new handhold
		/// </summary>
		public void ResetClimb() {
			// Player got stuck
			currentHandHold = null;
			currentHand = null;
			canClimb = true;
		}

		/// <summary>
		/// A handhold gets grabbed. Remember that handholds are linked, and player must grab a lower one first to be able to progress up
		/// </summary>
		/// <param name="handHold"></param>
		/// <param name="hand"></param>
		public bool PlayerGrab(ClimbHandHold handHold, GameObject hand) {

			// Grabs are ignored after EndClimb until ResetClimb runs.
			if (!canClimb) {
				return false;
			}

			if (currentHandHold == null) {
				currentHandHold = handHold.gameObject;
				currentHand = hand;
				lastPosition = hand.transform.position;
				return true;
			}
			else {
				// A grab replaces the current hold only when the new one is strictly higher; equal
				// or lower holds are refused.
				if(currentHandHold.transform.position.y < handHold.transform.position.y) {
					currentHandHold = handHold.gameObject;
					currentHand = hand;
					// lastPosition is reset on each grab so that switching hands produces no jump.
					lastPosition = hand.transform.position;
					return true;
				}
			}
			return false;
		}

	}
}
