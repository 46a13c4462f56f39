/*
 * Moves an opponent along world +x once the player is on the assigned spline. Update starts the
 * run, and sets the Animator's Running bool, on the first frame PlayerController reports spline.
 * It then moves runSpeed units per second until it is runDistance from its start position.
 */
using UnityEngine;
using Dreamteck.Splines;

namespace Mibelia
{
    public class RunOpponent : MonoBehaviour
    {
        public bool running = false;
        public float runDistance = 90f;
        public float runSpeed = 3f;
        public SplineComputer spline;
        private PlayerController player;
        private Vector3 startPosition;

        void Start()
        {
            player = FindObjectOfType<PlayerController>();
            startPosition = transform.position;
        }

        // Update is called once per frame
        void Update()
        {
            //check if can run
            if (!running)
            {
                if (player)
                {
                    if (player.GetSplineComputer() == spline)
                    {
                        running = true;
                        gameObject.GetComponent<Animator>().SetBool("Running", true);
                    }
                }
            }

            if (running)
            {
                if (Vector3.Distance(transform.position, startPosition) < runDistance)
                {
                    transform.position += Vector3.right * runSpeed * Time.deltaTime;
                }
                else
                {
                    // Only the animation stops here; running stays true, so this branch repeats
                    // every frame.
                    gameObject.GetComponent<Animator>().SetBool("Running", false);
                }
            }
        }
    }
}
