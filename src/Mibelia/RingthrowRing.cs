using UnityEngine;
using PriteFen;

namespace Mibelia
{
    public class RingthrowRing : MonoBehaviour
    {
        public RingThrowMinigame RingThrowMinigame;

        bool cylinderHit = false;
        public BoxCollider cylinderCollider;

        public AudioSource audioSource;
        public AudioClip audioClip;

        void Start()
        {
           
        }
        void Update()
        {
            // Back at rest between throws, the ring can score again on its next throw.
            if (RingThrowMinigame.ringRB.isKinematic)
            {
                cylinderHit = false;
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag("Ground"))
            {
                audioSource.PlayOneShot(audioClip);
            }
        }

        //When hit the cylinder, it adds points
        void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Score") && !cylinderHit)
            {
                cylinderHit = true;
                this.RingThrowMinigame.points += 10;
            }
        }
    }
}
