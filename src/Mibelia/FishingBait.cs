using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Drifts the bait sideways towards the top of the line and tracks how long it has been over a
    /// "Gem" trigger.
    /// </summary>
    public class FishingBait : MonoBehaviour
    {
        public float spotStayTime;
        private GameObject latestCollision;
        private Animator baitAnimator;

        public FishingMinigame minigame;
        
        // the top of the line the bait is attached to
        public Transform lineTop;
        
        /// <summary>
        /// These are the fractions of the remaining gap covered each frame. 0.08 closes about 8% of
        /// the x distance per frame. The slower spot rate keeps the bait over a spot longer.
        /// </summary>
        private float lerpSpeed = 0.08f;
        private float lerpSpeedSpot = 0.02f;
        
        // used for limiting bait moving
        private float latestPull;

        void Start()
        {
            baitAnimator = GetComponentInChildren<Animator>();
        }

        void Update()
        {
            if (lineTop == null)
            {
                return;
            }

            // if there is no fish on the hook, set bait position to a position above it
            if (latestCollision == null)
            {
                // Only x follows lineTop. The bait's y and z never change here.
                transform.position = new Vector3(
                    Mathf.Lerp(transform.position.x, lineTop.position.x, lerpSpeed),
                    transform.position.y,
                    transform.position.z);
            }
            // when a fish is on the hook, the bait should stay in place a little more.
            else
            {
                transform.position = new Vector3(
                    Mathf.Lerp(transform.position.x, lineTop.position.x, lerpSpeedSpot),
                    transform.position.y,
                    transform.position.z);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Gem"))
            {
                latestCollision = other.gameObject;
            }
        }

        void OnTriggerStay(Collider other)
        {
            if (other.gameObject == latestCollision)
            {
                // Adds the physics step for each stay callback, so spotStayTime counts time spent
                // in the latest "Gem" trigger.
                spotStayTime += Time.fixedDeltaTime;
            }
        }
        
        void OnTriggerExit(Collider other)
        {
            // Leaving any trigger, not only the tracked one, clears the spot and its timer.
            latestCollision = null;
            spotStayTime = 0f;
        }

        
        // Triggers the 'Bite' animation on the bait
        public void Bite()
        {
            if (baitAnimator == null)
            {
                return;
            }
            
            baitAnimator.SetTrigger("Bite");
        }

        /// <summary>
        /// Pulls the bait and resets the spot stay time.
        /// Limited to a one second cooldown.
        /// </summary>
        /// <returns> True if move was successful. </returns>
        public bool Pull()
        {
            // Rejects pulls that come within 1 s of the last successful one. latestPull starts at
            // zero, so a pull in the first second after startup is also rejected.
            if (Time.time - latestPull < 1f)
            {
                return false;
            }
            
            // The stay time is cleared even when no animator is found and the pull then fails.
            spotStayTime = 0f;
            
            if (baitAnimator == null)
            {
                return false;
            }
            
            baitAnimator.SetTrigger("Pull");
            
            latestPull = Time.time;
            return true;
        }
    }
}
