/*
 * Moves one ice pick between a resting position and three swing positions and judges each swing
 * against the climber's next rock. Half a second later it calls back the climber to climb or to
 * lose a life. During a swing the pick is detached from the climber, so it stays on the rock while
 * the climber moves. It is then reattached and eased back to rest, and the swinging flag keeps
 * swings from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class IcePick : MonoBehaviour
    {
        private Animator anim;
        public Vector3[] pickPositions;
        /// <summary>
        /// Caps SmoothDamp's speed; PickSwing sets it to 10 for the return and to 13 afterwards, so
        /// later swings toward a target are capped at 13.
        /// </summary>
        [Range(5, 15)]
        public float pickSpeed = 10f;
        private Vector3 velocity = Vector3.zero;
        public bool swinging;
        private Climber climber;

        private void Awake()
        {
            // Positions depend only on the object's name, so any pick not named exactly "Pick
            // Left" gets the right-hand set; the array needs at least four entries.
            if(gameObject.name == "Pick Left") // make sure dirs are in correct order
            {
                pickPositions[0] = new Vector3(-1, -2, -3.25f); // resting pos
                pickPositions[1] = new Vector3(-1.8f, 1f, -1.8f); // left
                pickPositions[2] = new Vector3(-0.3f, 2f, -1.8f); // straight / middle
                pickPositions[3] = new Vector3(1.8f, 1f, -1.8f); // right (none in this case)
            }
            else
            {
                pickPositions[0] = new Vector3(1, -2f, -3.25f); // resting pos
                pickPositions[1] = new Vector3(1.8f, 1f, -1.8f); // left (none in this case)
                pickPositions[2] = new Vector3(0.3f, 2f, -1.8f); // straight / middle
                pickPositions[3] = new Vector3(1.8f, 1f, -1.8f); // right
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            climber = GameObject.Find("Climber Game").GetComponent<Climber>();
            anim = GetComponentInChildren<Animator>();
        }

        /// <summary>
        /// Swing the pick and climb if the dirs match
        /// </summary>
        /// <param name="dir">0=idle/rest, 1=left, 2=middle, 3=right</param>
        public void SwingPick(int dir)
        {
            if (!swinging)
            {
                StartCoroutine(PickSwing(dir));
            }
        }

        IEnumerator PickSwing(int dir)
        {
            swinging = true;
            climber.currentPick = gameObject;
            //Move pick to position
            GameObject nextRock = climber.rocks[climber.points];
            // The next rock is read before the pick moves, and the move stops at 0.75 units, so
            // the judgement and animation start before the pick arrives.
            while (Vector3.Distance(pickPositions[dir], transform.localPosition) > 0.75f)
            {
                // With a smooth time of only 1.1 frame deltas, the movement is limited mostly by
                // pickSpeed.
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, pickPositions[dir], ref velocity, Time.deltaTime * 1.1f, pickSpeed);
                yield return new WaitForFixedUpdate();
            }


            if (dir == nextRock.GetComponent<RockScript>().direction)
            {
                //if correct dir
                anim.SetTrigger("Swing");
                // Invoke looks up the method by name after 0.5 s, so renaming ClimberClimb or
                // ClimberLose would leave these calls doing nothing.
                Invoke("ClimberClimb", 0.5f);
            }
            else
            {
                //Wrong dir
                anim.SetTrigger("Bounce");
                Invoke("ClimberLose", 0.5f);
            }

            while (Vector3.Distance(transform.localPosition, pickPositions[dir]) > 0.05f)
            {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, pickPositions[dir], ref velocity, Time.deltaTime * 1.1f, pickSpeed);
                yield return new WaitForFixedUpdate();
            }

            // Assigning parent keeps the world position, so the pick stays in place while Climb
            // moves the climber.
            transform.parent = GameObject.Find("MinigameObjects").transform; //Detach from player

            yield return new WaitForSeconds(0.3f);
            // Waits until the layer 0 animation is 70 percent through before reattaching.
            yield return new WaitUntil(() => anim.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f);
            transform.parent = climber.transform; //Attach to player

            pickSpeed = 10f;
            //Move back to origin
            while (Vector3.Distance(transform.localPosition, pickPositions[0]) > 0.05f)
            {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, pickPositions[0], ref velocity, Time.deltaTime * 1.1f, pickSpeed);
                yield return new WaitForFixedUpdate();
            }
            pickSpeed = 13f;
            yield return new WaitForSeconds(0.3f);
            // Cleared only after the pick is back at rest, plus 0.3 s.
            swinging = false;
        }

        private void ClimberClimb()
        {
            climber.ClimbCoroutine();
        }

        private void ClimberLose()
        {
            climber.LoseLife();
        }
    }
}
