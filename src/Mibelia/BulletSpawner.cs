using System.Collections;
using UnityEngine;

namespace Mibelia {

	/// <summary>
	/// Danger for the player to fly clear from
	/// </summary>
	public class BulletSpawner : MonoBehaviour {

		public Transform spawnPosition;
		public GameObject spawnObjectPrefab;
		public ParticleSystem sparksParticles;
		public Animator cannonAnimator;
		public float spawnDelay = 4f;
		public float salvoDelay = 0.9f;
		public int bulletsInSalvo = 3;
		public FlySwimMinigame player;

		private float lastSpawnTime;

		// Start is called before the first frame update
		void Start() {
		}

		// Update is called once per frame
		void Update() {
			// Cannons more than 10 units above or below the player stay idle.
			if(player == null || Mathf.Abs(player.transform.position.y - transform.position.y) > 10f) {
				return;
			}
			if (lastSpawnTime + spawnDelay < Time.time) {
				SpawnBullet();
			}
		}

		/// <summary>
		/// Launch bullet salvo from muzzle
		/// </summary>
		public void SpawnBullet() {
			// The timer restarts even when there is no prefab, so an empty spawner still waits
			// spawnDelay between attempts.
			lastSpawnTime = Time.time;
			if (spawnObjectPrefab) {
				// Stopping earlier coroutines keeps salvos from overlapping. Each shot takes
				// salvoDelay plus 0.1 seconds, which with the defaults is 3 × 1.0 = 3 seconds,
				// under the 4 second spawnDelay.
				StopAllCoroutines();
				StartCoroutine(SpawnBullets());
			}
		}

		/// <summary>
		/// Coroutine for launching salvo without blocking main thread
		/// </summary>
		/// <returns></returns>
		private IEnumerator SpawnBullets() {
			for(int i = 0; i < bulletsInSalvo; i++) {
				sparksParticles.Play();
				Instantiate(spawnObjectPrefab, spawnPosition.position, transform.rotation);
				// The trigger is reset before it is set so each shot fires the animation, even if
				// the last trigger was never used.
				cannonAnimator.ResetTrigger("Shoot");
				cannonAnimator.SetTrigger("Shoot");
				yield return new WaitForSeconds(salvoDelay);
				sparksParticles.Stop();
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
