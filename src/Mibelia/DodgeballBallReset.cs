namespace Mibelia
{
    using UnityEngine;

    public class DodgeballBallReset : MonoBehaviour
    {
        public DodgeBallMinigame DodgeBallMinigame;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// A Score trigger resets the ball at once, while ground contact uses the delayed reset.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Score"))
            {
                DodgeBallMinigame.ResetBall();
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if(collision.gameObject.CompareTag("Ground"))
            {
                DodgeBallMinigame.ResetBallDelay();
            }
        }
    }
}
