/*
 * When an object tagged Ball enters this trigger, the linked DodgeBallMinigame gains 10 points,
 * the hit sound plays, the rehabot animation starts and a particle effect is spawned under parent.
 * A coroutine then deactivates this object after a short wait and asks the minigame to schedule
 * the next target spawn.
 */
namespace Mibelia
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class DestroyRehabot : MonoBehaviour
    {
        public DodgeBallMinigame DodgeBallMinigame;
        public AudioSource audioSource;
        public AudioClip rehabotHit;
        public GameObject particleEffect;
        public GameObject parent;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Ball"))
            {
                DodgeBallMinigame.points += 10;
                audioSource.PlayOneShot(rehabotHit);
                DodgeBallMinigame.RehabotAnimation();
                StartCoroutine(WaitForAnimation());
                Instantiate(particleEffect, transform.position, Quaternion.identity).transform.SetParent(parent.transform);


            }
        }

        /// <summary>
        /// Waits 0.75 s in scaled time after the hit, then hides this target before calling
        /// TargetSpawnDelay.
        /// </summary>
        private IEnumerator WaitForAnimation()
        {
            yield return new WaitForSeconds(0.75f);
            gameObject.SetActive(false);
            DodgeBallMinigame.TargetSpawnDelay();
        }
    }
}
