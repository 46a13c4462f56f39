using UnityEngine;

namespace Mibelia {

	/// <summary>
	/// Bullet fired as danger for the player to fly clear from
	/// </summary>
	public class BulletMover : MonoBehaviour {

		public float moveSpeed = 2f;
		public float destroyAfter = 5f;

		private float startTime;

		// Start is called before the first frame update
		void Start() {
			startTime = Time.time;
		}

		// Update is called once per frame
		void Update() {
			transform.Translate(Vector3.forward * Time.deltaTime * moveSpeed);
			// A destroyAfter of zero or less keeps the bullet alive until something else removes
			// it.
			if (destroyAfter > 0 && Time.time > startTime + destroyAfter) {
				Destroy(gameObject);
			}
		}
	}
}
