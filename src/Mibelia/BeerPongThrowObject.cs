/*
 * Reacts to a thrown ball's trigger contacts by tag. An Obstacle hides the ball and launches the
 * target it belongs to, or else pushes the touched body upward. A Warning destroys the ball, and a
 * Gem reports a miss to BeerPongMinigame once. A polling coroutine clears alive after aliveTime
 * seconds, after which Gem contacts no longer count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class BeerPongThrowObject : MonoBehaviour
    {
        public bool alive = true;
        public float aliveTime = 5f;

        float throwTime;

        void Start()
        {
            throwTime = Time.time;
            StartCoroutine(AliveTimeCheck());
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.transform.CompareTag("Obstacle"))
            {
                // Hides the ball before resolving the target; deactivating also stops this
                // object's coroutines.
                transform.gameObject.SetActive(false);

                // The target script may sit on the collider's own object or on a parent.
                BeerPongTarget target = other.GetComponent<BeerPongTarget>();
                if (!target)
                {
                    target = other.GetComponentInParent<BeerPongTarget>();
                }

                if (target)
                {
                    target.JumpToSide();
                }
                else
                {
                    Debug.Log("No Target script found");
                    other.attachedRigidbody.AddForce(Vector3.up * 16, ForceMode.VelocityChange);
                    other.attachedRigidbody.AddTorque(new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)));
                }
            }

            if (other.transform.CompareTag("Warning"))
            {
                Destroy(gameObject);
            }

            if (other.transform.CompareTag("Gem"))
            {
                if (!alive) { return; }
                alive = false;
                BeerPongMinigame gameplayManager = FindObjectOfType<BeerPongMinigame>();
                if (gameplayManager)
                {
                    gameplayManager.TargetMissed();
                }
            }
        }

        IEnumerator AliveTimeCheck()
        {
            // Polls every 0.2 seconds, so alive may clear up to 0.2 seconds after aliveTime.
            WaitForSeconds wait = new WaitForSeconds(0.2f);
            while (true)
            {
                if (Time.time - throwTime > aliveTime)
                {
                    alive = false;
                    yield break;
                }
                yield return wait;
            }
        }
    }
}
