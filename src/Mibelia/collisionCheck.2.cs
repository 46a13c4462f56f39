/*
 * Turns its object's trigger and collision contacts into skiing minigame effects. A Warning
 * trigger shows the game's notification, an Obstacle trigger costs a heart and removes the
 * obstacle, an ObstaclePass trigger plays a sound and adds points, and touching Finish adds 20 and
 * ends the game. Update opens the end screen once when the hearts run out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class collisionCheck : MonoBehaviour
    {
        public SkiingMiniGame skiingminigame;
        /// <summary>
        /// Starts at 3, so the third obstacle hit ends the game.
        /// </summary>
        private int heartamount = 3;
        public AudioSource audiosource;
        public AudioClip checkpointsound;

        private UIMinigameCanvas minigamecanvas;

        public bool callgameend;

        void Start()
    {
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }

            callgameend = true;
        }

    void Update()
        {
            // callgameend makes the end screen and OnGameEnd run only once after hearts reach
            // zero.
            if (heartamount == 0 && callgameend == true)
            {
                minigamecanvas.OpenEndScreen("");
                skiingminigame.OnGameEnd();
                callgameend = false;
            }
        }
        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.tag == "Warning")
            {
                StartCoroutine(skiingminigame.PrintNotification());
            }

            if (other.gameObject.tag == "Obstacle")
            {
                minigamecanvas.LoseHeart();
                heartamount -= 1;
                skiingminigame.HitObstacle(other.gameObject, true, true, true);
                // Disables the collider two parents up and deactivates the hit object, so the same
                // obstacle cannot cost another heart.
                other.gameObject.transform.parent.parent.GetComponent<Collider>().enabled = false;
                other.gameObject.SetActive(false);
                StartCoroutine(LosingHeart());
            }
            if (other.gameObject.tag == "ObstaclePass")
            {
                StartCoroutine(PrintNotification());
                audiosource.PlayOneShot(checkpointsound);
                // Disabling the pass trigger makes each checkpoint count only once.
                other.gameObject.GetComponent<Collider>().enabled = false;
            }

        }

        void OnCollisionEnter(Collision collision)
        {
            // gameended stops a second Finish contact from adding 20 again or ending the game
            // twice.
            if (collision.gameObject.tag == "Finish" && skiingminigame.gameended == false)
            {
                skiingminigame.scoretextint = skiingminigame.scoretextint + 20;
                skiingminigame.OnGameEnd();
                skiingminigame.gameended = true;
            }
        }

        IEnumerator LosingHeart()
        {
            yield return new WaitForSeconds(2.4f);
        }

        /// <summary>
        /// Shows the notification for 2.5 seconds, then adds 20 to the skiing score after it hides.
        /// </summary>
        IEnumerator PrintNotification()
        {
            skiingminigame.notification.text = ("+10 Points").ToString();
            skiingminigame.notification.enabled = true;
            yield return new WaitForSeconds(2.5f);
            skiingminigame.notification.enabled = false;
            skiingminigame.scoretextint = skiingminigame.scoretextint + 20;
        }
    }
}
