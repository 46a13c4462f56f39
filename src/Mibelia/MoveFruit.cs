/*
 * Applies a frame-scaled downward force to a spawned fruit each frame. When it touches the
 * Player-tagged object, it removes itself, plays a clip and adds 10 points to its CatchingGame.
 */
using UnityEngine;

namespace Mibelia
{
    public class MoveFruit : MonoBehaviour
    {
        public CatchingGame CatchingGame;

        public Rigidbody RB;

        public AudioSource AudioSource;
        public AudioClip clip;
        void Start()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
        }

        void Update()
        {
            // Force is 100 × deltaTime per frame, so at 60 fps each push is about 1.67.
            RB.AddForce(Vector3.down * 100f * Time.deltaTime);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
          
                // Destroy takes effect at the end of the frame, so the lines after it still run.
                Destroy(this.gameObject);
                AudioSource.PlayOneShot(clip);
                // Each catch is worth 10 points, and this total sets the stars on the end screen.
                CatchingGame.points += 10;
            }
        }
    }
}
