using UnityEngine;

namespace Mibelia {

	/// <summary>
	/// Track the positions of the danger bullets and spawn more if needed
	/// </summary>
	public class BulletSpawnerManager : MonoBehaviour {

		public GameObject bulletSpawnerPrefab;
		public float firstSpawnerDistance;
		public float spawnerGap;
		public float sideDistance;
		public GameObject[] spawners;
		public int maxSpawners = 12;
		private FlySwimMinigame player;

		// Start is called before the first frame update
		void Start() {
			CreateDangerAreas();
		}

		/// <summary>
		/// Spawn linked threats in alternative sides
		/// </summary>
		public void CreateDangerAreas() {
			player = FindObjectOfType<FlySwimMinigame>();
			spawners = new GameObject[maxSpawners];
			bool toggle = true;
			for(int i = 0; i < maxSpawners; i++) {
				GameObject bulletSpawner = Instantiate(bulletSpawnerPrefab, transform);
				// Spawners stack upward by spawnerGap and alternate sides. Index 0 sits at
				// -sideDistance facing -90 degrees, index 1 at +sideDistance facing 90 degrees,
				// and so on. X is always 0 in world space.
				bulletSpawner.transform.position = new Vector3(0, firstSpawnerDistance + spawnerGap * i, (toggle ? -sideDistance : sideDistance) + transform.position.z);
				bulletSpawner.transform.rotation = Quaternion.Euler(0, toggle ? -90 : 90, 0);
				toggle = !toggle;
				spawners[i] = bulletSpawner;
				// All BulletSpawner children get the player reference, because while it is null
				// they never fire.
				BulletSpawner[] childSpawners = bulletSpawner.GetComponentsInChildren<BulletSpawner>();
				foreach (BulletSpawner spawner in childSpawners) {
					spawner.player = player;
				}
			}
		}
	}
}
