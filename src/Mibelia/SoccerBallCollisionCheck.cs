/*
 * Handles the soccer ball's collisions for SoccerBallMinigame. A goal costs a heart and sends the
 * ball back to its start after 3 seconds. A goalkeeper hit adds 7 points, shows "great!" and
 * resets the ball after 1.2 seconds. Update watches heartamount and ends the minigame once the
 * hearts run out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class SoccerBallCollisionCheck : MonoBehaviour
    {

        private UIMinigameCanvas minigamecanvas;

        public GameObject ball;

        public SoccerBallMinigame soccerminigame;

        public TextMeshProUGUI notification;

        public AudioSource audiosource;

        public AudioClip pointsound;

        public bool loseheart;

        /// <summary>
        /// The local heart count is kept in step with the canvas hearts, since both drop by one per
        /// goal. From 3, the third goal reaches 0 and ends the game.
        /// </summary>
        public int heartamount = 3;

        public BoxCollider leftgoalkeepercollider, rightgoalkeepercollider;

        public bool callgameend;


        void Start()
        {


            // Get reference to minigame canvas
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            callgameend = true;

        }

        void Update()
        {

            if (heartamount <= 0)
            {
                // The flag limits the check to one OnGameEnd call, since hearts stay at zero every
                // frame afterwards.
                if (callgameend == true)

                {
                    soccerminigame.OnGameEnd();
                    callgameend = false;
                }
            }

        }
        void OnCollisionEnter(Collision collision)
        {

            // A goal disables both goalkeeper colliders, and they stay off until the ball's next
            // collision with anything that is not tagged Goal.
            if (collision.gameObject.tag == "Goal")
            {
                ball.GetComponent<Rigidbody>().useGravity = true;
                ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
                StartCoroutine(SetBallDefaultPlace());
                minigamecanvas.LoseHeart();
                heartamount = heartamount - 1;
                leftgoalkeepercollider.enabled = false;
                rightgoalkeepercollider.enabled = false;

            }
            else
            {
                // A GoalKeeper collision also passes through this branch first, so the keeper
                // colliders are re-enabled before the points are awarded below.
                leftgoalkeepercollider.enabled = true;
                rightgoalkeepercollider.enabled = true;
                loseheart = false;
            }


            // Before each push back, gravity is turned on and velocity is zeroed, so the impulse
            // starts the ball from rest.
            if (collision.gameObject.tag == "GoalKeeper")
            {
                soccerminigame.scoretextint = soccerminigame.scoretextint + 7;
                ball.GetComponent<Rigidbody>().useGravity = true;
                ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
                StartCoroutine(SetBall());
            }
        }

        IEnumerator LosingHeart()
        {
            minigamecanvas.LoseHeart();
            yield return new WaitForSeconds(1.4f);
        }

        IEnumerator SetBall()
        {
            audiosource.PlayOneShot(pointsound);

            // The push back gets stronger from the fifth shot: an impulse of 7 up to shootcounter
            // 4, and 9 from 5 on.
            if (soccerminigame.shootcounter <= 4)
            {
                ball.GetComponent<Rigidbody>().AddForce(Vector3.back * 7f, ForceMode.Impulse);
            }

            if (soccerminigame.shootcounter >= 5)
            {
                ball.GetComponent<Rigidbody>().AddForce(Vector3.back * 9f, ForceMode.Impulse);
            }

            notification.text = $"great!".ToString();
            notification.enabled = true;

            yield return new WaitForSeconds(1.2f);
            notification.enabled = false;

            // The ball only returns to its start once the 1.2-second notification has passed.
            ball.transform.position = soccerminigame.defaultballposition.position;

        }



        public IEnumerator SetBallDefaultPlace()
        {

            // After a goal, the ball gets a fixed impulse of 7 and returns to the default position
            // 3 seconds later.
            ball.GetComponent<Rigidbody>().AddForce(Vector3.back * 7f, ForceMode.Impulse);

            yield return new WaitForSeconds(3f);
            ball.transform.position = soccerminigame.defaultballposition.position;


        }

    }

}
