/*
 * Handles collisions and triggers for the thrown disc and reports outcomes to DiscGolfMinigame:
 * goal, water, falling out of bounds, and passing or missing a mandatory. While a throw is in
 * flight, it samples the ground point below the disc every 0.1 s. That lets GetLastGoodPosition
 * return a recent ground spot. It also toggles dirt particles while touching the ground.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class DiscGolfDisc : MonoBehaviour
    {
        public DiscGolfLookAtArea latestLookAtArea;
        public DiscGolfMinigame discGolfMinigame;
        public ParticleSystem dirtParticles;

        /// <summary>
        /// Initial capacity 50 is only a size hint; the list grows as needed.
        /// </summary>
        private List<Vector3> latestGoodPositions;
        private bool recordingPositions;

        private void Start()
        {
            latestGoodPositions = new List<Vector3>(50);
            dirtParticles.Stop();
        }

        private void Update()
        {
            // Falling below y = -50 counts as out of bounds. Disabling stops Update, so it is
            // reported once.
            if (transform.position.y < -50)
            {
                discGolfMinigame.DiscOutOfBounds();
                enabled = false;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Goal"))
            {
                discGolfMinigame.OnGameEnd();
            }

            if (other.gameObject.CompareTag("Gem"))
            {
                latestLookAtArea = other.GetComponent<DiscGolfLookAtArea>();
            }
            // A pass disables the mandatory's colliders, so later contact with its Rock colliders
            // is not counted as a miss.
            if (other.gameObject.CompareTag("Score"))
            {
                Debug.Log("Mando pass");
                other.gameObject.transform.parent.GetComponent<DiscGolfMandatory>().DisableColliders();

            }
            if (other.gameObject.CompareTag("Rock"))
            {
                Debug.Log("Mando miss");
                // The miss is passed the mandatory's drop zone.
                discGolfMinigame.MandatoryMissed(other.gameObject.transform.parent.GetComponent<DiscGolfMandatory>().dropZone);

            }
        }

        void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag("Hole"))
            {
                // Reports the first contact point, then disables Update.
                discGolfMinigame.DiscInWater(collision.GetContact(0).point);
                enabled = false;
            }
        }

        void OnCollisionStay(Collision collision)
        {
            // Plays only when stopped, so staying on the ground does not restart the particles
            // every physics step.
            if (collision.gameObject.CompareTag("Ground") && dirtParticles.isStopped)
            {
                dirtParticles.Play();
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            if (collision.gameObject.CompareTag("Ground") && !dirtParticles.isStopped)
            {
                dirtParticles.Stop();
            }
        }

        public Vector3 GetLastGoodPosition()
        {
            if (latestGoodPositions.Count == 0)
            {
                Debug.Log("No positions in latest good position list");
                return transform.position;
            }
            if (latestGoodPositions.Count == 1) return latestGoodPositions[0];
            // Returns the second-to-last sample, one step behind the newest. With 5 samples it
            // returns index 3; with 1 it returns that one; with none it falls back to the current
            // position.
            return latestGoodPositions[latestGoodPositions.Count - 2];
        }

        public void ThrowStart()
        {
            // Stops any earlier recording before clearing, so old samples do not mix into the new
            // throw.
            StopAllCoroutines();
            latestGoodPositions.Clear();
            StartCoroutine(RecordPositions());
        }

        public void ThrowEnd()
        {
            recordingPositions = false;
        }

        IEnumerator RecordPositions()
        {
            recordingPositions = true;
            WaitForSeconds wait = new WaitForSeconds(0.1f);
            // Water is in the mask so that water surfaces stop the ray. Because only Ground hits
            // are stored, positions over water are skipped.
            int layerMask = LayerMask.GetMask("World", "Water");
            while (recordingPositions)
            {
                
                if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, 100, layerMask) && hit.collider.CompareTag("Ground"))
                {
                    latestGoodPositions.Add(hit.point);
                }
                yield return wait;
            }
        }
    }
}
