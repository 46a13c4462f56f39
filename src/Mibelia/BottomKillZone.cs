using UnityEngine;

namespace Mibelia {

	/// <summary>
	/// A trap area that follows the bottom of the player until they fall into the hole
	/// </summary>
	public class BottomKillZone : MonoBehaviour {

		public FlySwimMinigame player;
		public Transform[] bladeObjects;
		public float minSpeed = 1f;
		public float maxSpeed = 2.5f;

		readonly float maxDistance = 6f;
		private Vector3 resetPosition;
		float currentSpeed = 0f;

		// Start is called before the first frame update
		void Start() {
			resetPosition = transform.position;
			if (player == null) {
				player = FindObjectOfType<FlySwimMinigame>();
			}
		}

		// Update is called once per frame
		void Update() {
			if (!player) {
				return;
			}
			// Before the start, the zone returns to its reset position only once the player has
			// dropped below it.
			if (player.IsWaitingForStart()) {
				// Wait for player to go past the hole top edge
				if (player.transform.position.y < transform.position.y) {
					Reset();
				}
				return;
			}
			// When the player rises fast inside the danger area, the zone follows at 95% of the
			// player's vertical speed, so it falls behind slowly.
			if (player.InDangerArea() && player.verticalVelocity > 1.5f) {
				transform.position = new Vector3(transform.position.x, transform.position.y + player.verticalVelocity * 0.95f * Time.deltaTime, transform.position.z);
			}
			else {
				float speed = player.verticalVelocity;
				if (speed < minSpeed) {
					// A slow climb is raised to minSpeed only when more than one second has passed
					// since the last flap.
					if (Time.time > player.GetLastFlapTime() + 1) {
						speed = minSpeed;
					}
				}
				else if (speed > maxSpeed) {
					speed = maxSpeed;
				}
				transform.position = new Vector3(transform.position.x, transform.position.y + speed * Time.deltaTime, transform.position.z);
			}
			// If the player gets ahead by more than 6 units, the zone jumps to exactly 6 below
			// them.
			if (player.transform.position.y - transform.position.y > maxDistance) {
				// Too slow, catch off guard, drag up
				transform.position = new Vector3(transform.position.x, player.transform.position.y - maxDistance, transform.position.z);
			}
		}

		/// <summary>
		/// Reset start position
		/// </summary>
		public void Reset() {
			transform.position = resetPosition;
			currentSpeed = 0f;
		}

	}
}
