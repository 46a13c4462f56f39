using UnityEngine;
using PriteFen;

namespace Mibelia
{
    public class DestroySnowMan : MonoBehaviour
    {
        public SnowBallFight snowBallFight;
        public GameObject snowEffect;
        public GameObject parent;

        public AudioSource audioSource;
        public AudioClip audioClip;

        void Start()
        {
           
        }

        void Update()
        {
          
        }

        //When ball hits the snowman, it hides it, starts the respawn delay and spawns a snow effect, adds points as well
        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Ball"))
            {
                audioSource.PlayOneShot(audioClip);
                // The snowman is deactivated before the respawn delay is requested, so
                // SnowBallFight has to reactivate it. Each hit scores 10.
                gameObject.SetActive(false);
                snowBallFight.points += 10;
                snowBallFight.TargetSpawnDelay();

                GameObject hit = Instantiate(snowEffect, transform.position, Quaternion.identity);
                // The effect is parented to parent so it stays with that object and not with the
                // hidden snowman.
                hit.transform.SetParent(parent.transform);
            }
        }
    }
}
