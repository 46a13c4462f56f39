/*
 * A collectible star. When the player enters its trigger, it hides itself, asks the minigame to
 * play the pickup sound, and spawns a particle effect at its own pose that is destroyed after five
 * seconds.
 */
using UnityEngine;

namespace Mibelia
{
    public class HolePickup : MonoBehaviour
    {
        public GameObject starParticlePrefab;

        // Start is called before the first frame update
        void Start()
        {

        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                this.gameObject.SetActive(false);
                // Requires a HoleInTheWallMinigame in the scene.
                FindObjectOfType<HoleInTheWallMinigame>().PickupHit();

                GameObject particle = Instantiate(starParticlePrefab);
                particle.transform.position = transform.position;
                particle.transform.rotation = transform.rotation;
                particle.transform.SetParent(transform.parent);
                Destroy(particle, 5);
            }
        }
    }
}
