/*
 * Reacts to objects tagged Score entering its trigger. Each one plays a hit sound, spawns a dust
 * effect, fades the dust sprite by 0.1 alpha and adds 5 points to the rug minigame.
 */
using UnityEngine;

namespace Mibelia
{
    public class MattoHit : MonoBehaviour
    {
        public MatonTamppausMinigame MatonTamppausMinigame;
        public GameObject dustEffect;
        public GameObject parent;
        public SpriteRenderer dust;
        public AudioSource audioSource;
        public AudioClip mattoHit;
        private float dustAlpha = 1;

        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            // Applies dustAlpha every frame and keeps the sprite's RGB. After 10 hits the alpha is
            // close to 0, the same hit count that brings the minigame to 50 points.
            dust.color = new Color(dust.color.r, dust.color.g, dust.color.b, dustAlpha);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag("Score"))
            {
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Score"))
            {
                audioSource.PlayOneShot(mattoHit);
                // The effect appears at a fixed world position, not at the contact point, and is
                // parented under parent.
                Instantiate(dustEffect, new Vector3(-33.88f, 5.32f, -21.87f), Quaternion.Euler(0, 0, 0)).transform.SetParent(parent.transform);
                dustAlpha -= 0.1f;
                MatonTamppausMinigame.points += 5;
                
            }
        }
    }
}
