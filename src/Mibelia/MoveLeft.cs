/*
 * Moves an arcade obstacle left and settles its outcome: it either reaches the far edge and adds
 * points, or touches the player and costs a life.
 */
using UnityEngine;

namespace Mibelia
{
    public class MoveLeft : MonoBehaviour
    {
        /// <summary>
        /// This must be set before the first Update, and ArcadeMinigame.SpawnObstacle assigns it
        /// right after Instantiate.
        /// </summary>
        public ArcadeMinigame ArcadeMinigame;
        private float speed = 1f;

        void Start()
        {

        }

        void Update()
        {
            transform.Translate(Vector3.left * speed * Time.deltaTime, Space.World);

            // Spawned at x = -1233 and moving 1 unit per second, an obstacle reaches -1236 after
            // about three seconds, is removed and adds 7 points; Destroy is deferred, so the
            // scoring line still runs.
            if (transform.position.x <= -1236f)
            {
                Destroy(gameObject);
                ArcadeMinigame.points = ArcadeMinigame.points + 7;
            }
        }
        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Only a collider tagged Player counts, and the obstacle removes itself so each hit
            // costs one life.
            if(collision.CompareTag("Player"))
            {
                Destroy(gameObject);
                ArcadeMinigame.PlayerHit();
            }
        }
  
    }
}
