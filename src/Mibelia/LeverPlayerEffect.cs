/*
 * Reacts to the player's collisions: an Obstacle-tagged object gets one pass particle, while a
 * Rock-tagged object gets two and ends the minigame through GoalReached. In both cases the first
 * collider found in the hit object's hierarchy is disabled.
 */
using UnityEngine;

namespace Mibelia {
    public class LeverPlayerEffect : MonoBehaviour {
        public GameObject playerPassParticlePrefab;
        void OnCollisionEnter(Collision collision) {
            if (collision.transform.CompareTag("Obstacle")) {
                collision.transform.GetComponentInChildren<Collider>().enabled = false;
                // spawn particle
                GameObject newParticle = Instantiate(playerPassParticlePrefab);
                newParticle.transform.position = collision.transform.position;
                // Each particle is parented to the hit object and destroyed after 5 seconds.
                newParticle.transform.SetParent(collision.transform);
                Destroy(newParticle, 5f);
            }
            if (collision.transform.CompareTag("Rock")) {
                collision.transform.GetComponentInChildren<Collider>().enabled = false;
                for (int i = 0; i < 2; i++) {
                    GameObject newParticle = Instantiate(playerPassParticlePrefab);
                    newParticle.transform.position = collision.transform.position;
                    newParticle.transform.SetParent(collision.transform);
                    Destroy(newParticle, 5f);
                }
                FindObjectOfType<LeverMinigame>().GoalReached();
            }
        }
    }
}
