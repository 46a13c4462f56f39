/*
 * Tracks one basketball throw. Leaving the top trigger and then the bottom trigger sets score, and
 * a floor hit while marked in the air starts the minigame's ResolveThrow. ResetBall clears the
 * pass state between throws. Collisions also play a bounce sound scaled by speed.
 */
using UnityEngine;

namespace Mibelia
{
    public class BasketballBall : MonoBehaviour
    {
        public AudioClip[] bounceSounds;

        public Collider topTrigger;
        public Collider bottomTrigger;
        public BasketballMinigame minigame;

        public LayerMask floor;
        private bool topTriggerPassed = false;
        public bool score = false;
        private bool inAir = false;

        private Rigidbody rb;
        private float latestCollision = 0;

        // Start is called before the first frame update
        void Start()
        {
            rb = GetComponent<Rigidbody>();
        }

        void OnTriggerEnter(Collider other)
        {
        }

        void OnTriggerExit(Collider other)
        {
            // Order matters: the bottom exit counts only after a top exit, otherwise it only logs.
            if (other == topTrigger)
                topTriggerPassed = true;
            if (other == bottomTrigger)
            {
                if (topTriggerPassed)
                {
                    score = true;
                }
                else
                {
                    Debug.Log("Bottom trigger exit with no top trigger pass");
                }
            }
        }

        public void ResetBall()
        {
            topTriggerPassed = false;
            score = false;
        }

        public void Freeze()
        {
            rb.isKinematic = true;
        }

        public void UnFreeze()
        {
            rb.isKinematic = false;
        }

        public void SetAirValue(bool value){
            inAir = value;
        }

        void OnCollisionEnter(Collision other)
        {
            // Adding the hit layer's bit leaves the mask unchanged only if that layer is already
            // in it. Floor on layer 8 with mask 256 gives 256 | 256 == 256. Clearing inAir makes a
            // bouncing ball resolve its throw only once.
            if(inAir && floor == (floor | 1 << other.gameObject.layer))
            {
                StartCoroutine(minigame.ResolveThrow());
                inAir = false;
            }

            // Bounce sounds are spaced at least 0.1 s apart and need a speed above 0.1.
            if (Time.time - latestCollision > 0.1f)
            {
                if (rb.velocity.magnitude > 0.1f)
                {
                    // Volume is 0.8 × clamp01(speed × 0.3): speed 2 gives 0.48, and any speed of
                    // about 3.34 or more gives the full 0.8.
                    AudioController.PlayClip2d(bounceSounds[Random.Range(0, bounceSounds.Length)], 0.8f * Mathf.Clamp01(rb.velocity.magnitude * 0.3f));
                    latestCollision = Time.time;
                }
            }

        }


    }
}
