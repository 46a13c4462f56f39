/*
 * Drives the air-hockey disc's physics and scoring from its collision callbacks. Update serves the
 * first disc once TableHockeyMiniGame.gamestarted turns true, and it redraws the score line every
 * frame. OnCollisionEnter reflects the disc off walls and blockers, relaunches it from sticks, and
 * starts a goal coroutine when the disc reaches a goal. The goal coroutines and GameStart
 * reposition the disc, wait, and push it toward a stick. While doing so they toggle goalhappened
 * and gamehasstarted, which TableHockeyMiniGame reads to pause its opponent stick and its stall
 * check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class BallCollisionCheck : MonoBehaviour
    {
        /// <summary>
        /// Shared game object that supplies the disc, sticks and goals, and receives the
        /// scoretextint and goalpoint increments made here.
        /// </summary>
        public TableHockeyMiniGame hockeygame;
        public TextMeshProUGUI notification;

        public GameObject ownmast1;
        public GameObject ownmast2;
        public GameObject oppmast1;
        public GameObject oppmast2;
        public GameObject leftlong;
        public GameObject rightlong;

        public AudioClip audioclip;
        public AudioSource audiosource;

        /// <summary>
        /// True once a disc is in play; TableHockeyMiniGame runs its stall relaunch only while this
        /// is true.
        /// </summary>
        public bool gamehasstarted;
        /// <summary>
        /// True from a goal until the disc is served again; the opponent stick stops tracking the
        /// disc meanwhile.
        /// </summary>
        public bool goalhappened;
        /// <summary>
        /// Counts disc contacts that start OwnGoal; shown as the second number of the score line.
        /// </summary>
        int owngoalcounter;
        /// <summary>
        /// Counts disc contacts that start goal(); shown as the first number of the score line.
        /// </summary>
        int opponentgoalcounter;
        bool shootonce = true;
        bool startgameonce = true;
        /// <summary>
        /// Keeps a second goal coroutine from starting while the disc is still touching a goal.
        /// </summary>
        bool setonce = true;

        public AudioClip stickhitclip;
        public AudioClip wallhitclip;
        public AudioClip goalClip;
        public AudioClip ownGoalClip;

        void Start()
        {
            this.shootonce = true;
            this.goalhappened = false;
            this.notification.gameObject.SetActive(false);
        }

        void Update()
        {
            // startgameonce limits this to the first frame gamestarted is true; later serves come
            // from the goal coroutines or the stall check.
            if (this.hockeygame.gamestarted == true && this.startgameonce == true)
            {
                StartCoroutine(GameStart());
                this.startgameonce = false;
            }
            // Rewritten every frame, so the counters need no other refresh; two goals scored and
            // one conceded reads 2-1.
            this.notification.text = string.Format("Sinä {0}-{1} Rehabot", opponentgoalcounter, owngoalcounter);
        }

        /// <summary>
        /// Each tag is tested in its own if, so an object carrying one tag runs at most one branch
        /// per contact.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.tag == "OwnMast")
            {
                audiosource.PlayOneShot(wallhitclip);
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                // Mast hits flip only x and keep the speed, so (0.5, 0, -0.3) leaves as (-0.5, 0,
                // -0.3).
                velocity.x = -velocity.x;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }

            if (collision.gameObject.tag == "OpponentMast")
            {
                audiosource.PlayOneShot(wallhitclip);
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.x = -velocity.x;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }
            if (collision.gameObject.tag == "LeftLong")
            {
                audiosource.PlayOneShot(wallhitclip);
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                // Long side walls flip z instead: (0.5, 0, -0.3) leaves as (0.5, 0, 0.3).
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }

            if (collision.gameObject.tag == "RightLong")
            {
                audiosource.PlayOneShot(wallhitclip);
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }
            if (collision.gameObject.tag == "OwnStick")
            {
                audiosource.PlayOneShot(stickhitclip);
                // Velocity is zeroed before the impulse, so every stick hit leaves at the same
                // speed, 0.13 divided by the disc's mass, whatever speed it arrived with.
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = Vector3.zero;
                this.hockeygame.disc.transform.LookAt(this.hockeygame.opponentgoal.transform);
                // The impulse follows this component's own forward axis, so it heads at the LookAt
                // target when this script sits on the disc, which TableHockeyMiniGame also expects
                // when it fetches BallCollisionCheck from the disc.
                this.hockeygame.disc.GetComponent<Rigidbody>().AddForce(transform.forward * 0.13f, ForceMode.Impulse);
            }
            if (collision.gameObject.tag == "OpponentStick")
            {
                audiosource.PlayOneShot(stickhitclip);
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = Vector3.zero;
                this.hockeygame.disc.transform.LookAt(this.ownmast1.transform);
                this.hockeygame.disc.GetComponent<Rigidbody>().AddForce(transform.forward * 0.13f, ForceMode.Impulse);
            }
            if (collision.gameObject.tag == "OwnGoal")
            {
                audiosource.PlayOneShot(ownGoalClip);
                // The sound plays on every contact, but the coroutine starts only while setonce is
                // true, so repeated contacts during one goal count once.
                if (this.setonce == true)
                {
                    StartCoroutine(OwnGoal());
                    this.setonce = false;
                }
            }
            if (collision.gameObject.tag == "OpponentGoal")
            {
                audiosource.PlayOneShot(goalClip);
                // The 7 points are added outside the setonce guard, once per contact; three
                // single-contact goals give scoretextint 21, which reaches SetEndStars and the
                // manager.
                hockeygame.scoretextint = hockeygame.scoretextint + 7;
                if (this.setonce == true)
                {
                    StartCoroutine(goal());
                    this.setonce = false;
                }
            }

            // Blocker pieces around both sticks reflect only the z component and play no sound.
            if (collision.gameObject.tag == "OwnCubeLeft")
            {
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }
            if (collision.gameObject.tag == "OwnCubeRight")
            {
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }
            if (collision.gameObject.tag == "OwnCubeBack")
            {
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }
            if (collision.gameObject.tag == "OppStickLeft")
            {
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }
            if (collision.gameObject.tag == "OppStickRight")
            {
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }
            if (collision.gameObject.tag == "OppStickBack")
            {
                Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
                velocity.z = -velocity.z;
                this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            }

        }
        /// <summary>
        /// Leaving either goal trigger re-arms setonce, so a later goal can count even before the
        /// running goal coroutine finishes.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.tag == "OwnGoal")
            {
                this.setonce = true;
            }
            if (other.gameObject.tag == "OpponentGoal")
            {
                this.setonce = true;
            }
        }
        /// <summary>
        /// After the player scores, this hides the disc at the origin for 2 s, holds it still at
        /// the kickoff point for 1 s, then serves it toward the opponent stick with a 0.12 impulse.
        /// gamehasstarted stays false meanwhile, which suspends the stall relaunch.
        /// </summary>
        private IEnumerator goal()
        {
            // The compound assignment raises the counter by one, and the outer assignment stores
            // that same value.
            this.opponentgoalcounter = this.opponentgoalcounter += 1;
            this.goalhappened = true;
            this.gamehasstarted = false;
            // goalpoint counts only the player's goals; OwnGoal leaves it unchanged.
            this.hockeygame.goalpoint += 1;
            this.hockeygame.disc.transform.position = Vector3.zero;
            audiosource.PlayOneShot(audioclip);

            yield return new WaitForSeconds(2f);
            this.hockeygame.disc.transform.position = new Vector3(191.759f, 3.6501f, 77.522f);
            Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
            // Zeroing velocity after the move keeps leftover motion from carrying the disc off the
            // kickoff point during the 1 s wait.
            velocity = Vector3.zero;
            this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            yield return new WaitForSeconds(1f);
            this.hockeygame.disc.transform.LookAt(this.hockeygame.opponentstick.transform);
            this.hockeygame.disc.GetComponent<Rigidbody>().AddForce(transform.forward * 0.12f, ForceMode.Impulse);
            this.setonce = true;
            this.gamehasstarted = true;
            this.goalhappened = false;
        }
        /// <summary>
        /// Mirrors goal() for a conceded goal, without the score, goalpoint or extra sound, and
        /// serves toward the player's stick.
        /// </summary>
        private IEnumerator OwnGoal()
        {
            this.owngoalcounter = this.owngoalcounter += 1;
            this.goalhappened = true;
            this.gamehasstarted = false;
            this.hockeygame.disc.transform.position = Vector3.zero;
            yield return new WaitForSeconds(2f);
            this.hockeygame.disc.transform.position = new Vector3(191.759f, 3.6501f, 77.522f);
            Vector3 velocity = this.hockeygame.disc.GetComponent<Rigidbody>().velocity;
            velocity = Vector3.zero;
            this.hockeygame.disc.GetComponent<Rigidbody>().velocity = velocity;
            yield return new WaitForSeconds(1f);
            this.hockeygame.disc.transform.LookAt(this.hockeygame.stick.transform);
            this.hockeygame.disc.GetComponent<Rigidbody>().AddForce(transform.forward * 0.12f, ForceMode.Impulse);
            this.setonce = true;
            this.gamehasstarted = true;
            this.goalhappened = false;
        }
        /// <summary>
        /// Called once by Update and again by TableHockeyMiniGame after the disc barely moves for
        /// over 3 s. It holds the disc at a fixed position with zero rotation for 2.4 s, then
        /// places it still at the kickoff point and pushes it toward the player's stick.
        /// </summary>
        public IEnumerator GameStart()
        {
            this.hockeygame.disc.transform.position = new Vector3(509.286f, 12689.1f, 123.571f);
            this.hockeygame.disc.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            yield return new WaitForSeconds(2.4f);
            this.hockeygame.disc.transform.position = new Vector3(191.759f, 3.6501f, 77.522f);
            this.hockeygame.disc.GetComponent<Rigidbody>().velocity = Vector3.zero;
            this.hockeygame.disc.transform.LookAt(this.hockeygame.stick.transform);
            this.hockeygame.disc.GetComponent<Rigidbody>().AddForce(transform.forward * 0.12f, ForceMode.Impulse);
            // Unlike the goal coroutines, this leaves setonce and goalhappened untouched.
            this.gamehasstarted = true;
        }
    }
}
