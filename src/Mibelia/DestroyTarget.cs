/*
 * When the ball enters this target's trigger, it plays a sound, hides the target, spawns a hit
 * effect under a parent object, adds 5 points and asks the handball minigame to respawn the
 * target.
 */
using UnityEngine;

namespace Mibelia
{
    public class DestroyTarget : MonoBehaviour
    {
        public HandBallMinigame HandBallMinigame;
        public GameObject effect;
        public GameObject effectParent;
        public AudioSource audioSource;
        public AudioClip audioClip;

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Ball"))
            {
                audioSource.PlayOneShot(audioClip);
                this.gameObject.SetActive(false);
                Object.Instantiate(effect, transform.position, Quaternion.identity).transform.SetParent(effectParent.transform);
                HandBallMinigame.points += 5;
                // The respawn delay runs as a coroutine on the minigame, because this object has
                // just been deactivated and cannot start coroutines.
                HandBallMinigame.TargetSpawnDelay();
            }
        }
    }
}
