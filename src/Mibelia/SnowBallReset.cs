/*
 * Reacts to the snowball's contacts. Entering a trigger tagged "Score" resets the ball, while
 * hitting an object tagged "Ground" plays a sound, leaves a snow effect and resets the ball.
 */
using UnityEngine;

namespace Mibelia
{
    public class SnowBallReset : MonoBehaviour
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

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Score"))
            {
                snowBallFight.ResetBall();
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if(collision.gameObject.CompareTag("Ground"))
            {
                audioSource.PlayOneShot(audioClip);
                // The effect spawns at this object's position at impact, before ResetBall moves
                // the ball.
                GameObject _snowEffect = Instantiate(snowEffect, transform.position, Quaternion.identity);
                _snowEffect.transform.SetParent(parent.transform);

                snowBallFight.ResetBall();
            }
        }
    }
}
