/*
 * Moves a spawned cube forward along world Z every frame. Its speed steps up as the shared
 * SmashTheBallsGame clears its level flags, and drops to zero once that game ends. When a trigger
 * from an object tagged Sword arrives, it plays the hit sound and particles, adds one point to the
 * game's score and removes the cube half a second later. A trigger from an object tagged
 * DestroyWall removes the cube at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Mibelia
{
    public class CubeMove : MonoBehaviour
    {
        public ParticleSystem partsys1;
        public ParticleSystem partsys2;
        public ParticleSystem partsys3;
        public ParticleSystem partsys4;
        public AudioSource audiosource;
        public AudioClip clip;
        public SmashTheBallsGame smashtheballs;

        float speed = 2f;

        private void Awake()
        {
            partsys1.Stop();
            partsys2.Stop();
            partsys3.Stop();
        }

        // Start is called before the first frame update
        void Start()
        {
            // Lays the cube 90 degrees about X and snaps its first child onto the cube's own
            // position, so the object needs at least one child.
            gameObject.transform.rotation = Quaternion.Euler(90, 0, 0);
            gameObject.transform.GetChild(0).transform.position = gameObject.transform.position;

            speed = 2f;

            // The game reference found here is read every frame in Update, so a SmashTheBallsGame
            // must exist in the scene by the time Start runs.
            smashtheballs = FindObjectOfType<SmashTheBallsGame>();
        }

        // Update is called once per frame
        void Update()
        {
            // The position moves before the speed checks below, so a speed change shows from the
            // next frame on.
            transform.position += Vector3.forward * Time.deltaTime * speed;

            // Each later match overwrites the earlier one, so the order matters: with waitonce and
            // waitonceforlevel3 both cleared the speed ends at 3.5, and gameended sets 0 over all
            // of them.
            if(!smashtheballs.waitonce)
            {
                speed = 3f;
            }

            if(!smashtheballs.waitonceforlevel3)
            {
                speed = 3.5f;
            }

            if(!smashtheballs.waitonceforlevel4)
            {
                speed = 4f;
            }
            if (smashtheballs.gameended)
            {
                speed = 0f;
            }

            }


        IEnumerator destroyCubeAfterTime()
        {
            yield return new WaitForSeconds(0.5f);
            Destroy(this.gameObject);

        }

        void OnTriggerEnter(Collider other)
        {

            if (other.gameObject.tag == "Sword")
            {
                audiosource.PlayOneShot(clip);
                partsys1.Play();
                partsys2.Play();
                partsys3.Play();
                partsys4.Play();

                // Removal waits half a second in the coroutine, so the hit sound and particles
                // have started before the cube disappears.
                StartCoroutine(destroyCubeAfterTime());
                
                smashtheballs.scoretextint = smashtheballs.scoretextint + 1;
            }

            if (other.gameObject.tag == "DestroyWall")
            {
                Destroy(this.gameObject);
            }


        }

    }
}
