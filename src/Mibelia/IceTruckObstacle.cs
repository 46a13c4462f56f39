/*
 * A destructible obstacle. On destruction it spawns each configured particle effect at its
 * position, removes the effects after five seconds, and deactivates itself rather than being
 * destroyed.
 */
using UnityEngine;

namespace Mibelia
{
    public class IceTruckObstacle : MonoBehaviour
    {
        public GameObject[] destructionParticlePrefabs;

        // Start is called before the first frame update
        void Start()
        {

        }

        public void DestroyObstacle()
        {
            // Once the obstacle is deactivated, later calls do nothing, so the effects spawn only
            // once per activation.
            if (!gameObject.activeSelf)
                return;

            foreach (GameObject prefab in destructionParticlePrefabs)
            {
                GameObject particle = Instantiate(prefab);
                particle.transform.position = transform.position;
                Destroy(particle, 5);
            }

            this.gameObject.SetActive(false);
        }
    }
}
