/*
 * Drives the ball side of the batting game. A power bar sweeps between empty and full, and when
 * the bat's trigger touches the ball, the ball gets a forward impulse scaled by the bar, its
 * constraints are released and the minigame's score rises by 10. Landing on the ground, or in the
 * pool early in the round, starts a reset. Two seconds later, the reset puts bat and ball back and
 * refreezes the ball. It then blocks swings for two more seconds through the minigame's cooldown
 * flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class TennisBallCollisionCheck : MonoBehaviour
    {
        public BaseballMinigame baseballminigame;
        public Camera cam1;
        public Camera cam2;
        public GameObject bar;
        public Image fillBar;
        /// <summary>
        /// Direction of the bar's sweep; flipped at either end.
        /// </summary>
        private bool barFilling = true;

        public float forceBarSpeed = 1;
        public ParticleSystem partsys;
        public AudioSource audiosource;
        public AudioClip clip;
        public bool soundonce;
        /// <summary>
        /// True while a hit may register; cleared for 2.2 s after each hit so that one swing scores
        /// only once.
        /// </summary>
        public bool hitCoolDown;

        private void Start()
        {
            soundonce = true;
            hitCoolDown = true;
        }

        // Update is called once per frame
        void Update()
        {
            if (barFilling)
            {
                // With forceBarSpeed 1, the bar takes about one second to fill and one second to
                // empty.
                fillBar.fillAmount += Time.deltaTime * forceBarSpeed;

                if (fillBar.fillAmount >= 1)
                {
                    barFilling = false;
                }
            }
            else
            {
                fillBar.fillAmount -= Time.deltaTime * forceBarSpeed;

                if (fillBar.fillAmount <= 0)
                {
                    barFilling = true;
                }

            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.tag == "Bat" && hitCoolDown == true)
            {
                // A full bar is cut to 0.95, so the largest impulse is 19; at a fill of 0.5 it is
                // 10.
                if (fillBar.fillAmount >= 1)
                {
                    fillBar.fillAmount = 0.95f;
                }
                baseballminigame.rb.AddForce(baseballminigame.ball.transform.forward * 20 * fillBar.fillAmount, ForceMode.Impulse);
                // Constraints are removed so the struck ball can fly and fall; SetBallBack
                // restores the Y freeze.
                baseballminigame.rb.constraints = RigidbodyConstraints.None;
                baseballminigame.scoretextint += 10;
                StartCoroutine(HitCoolDown());
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.tag == "Ground")
            {
                // The ground stops the ball at once; the reset follows two seconds later.
                baseballminigame.rb.velocity = Vector3.zero;
                StartCoroutine(SetBallBack());
            }

            if (collision.gameObject.tag == "Pool")
            {
                partsys.Play();

                // A ball landing in the pool is reset only in the first 30 s of the round.
                if (Time.time - baseballminigame.starttime < 30)
                {
                    StartCoroutine(SetBallBack());
                }

                // The splash sound plays only once, because nothing in the shown code sets
                // soundonce back to true.
                if (soundonce == true)
                {
                    audiosource.PlayOneShot(clip);
                    soundonce = false;
                }
            }
        }

        private IEnumerator CoolDown()
        {

            baseballminigame.cooldown = true;
            yield return new WaitForSeconds(2.0f);
            baseballminigame.cooldown = false;
        }

        private IEnumerator SetBallBack()
        {
            yield return new WaitForSeconds(2f);

            baseballminigame.bat.transform.position = new Vector3(-59.901f, 1399.82f, -20.254f); //bat position
            baseballminigame.ball.transform.position = new Vector3(-60.106f, 1401.015f, -19.969f); //ball position
            baseballminigame.rb.velocity = Vector3.zero;

            baseballminigame.bat.transform.position = new Vector3(-59.901f, 1399.82f, -20.254f); //bat position
            baseballminigame.ball.transform.position = new Vector3(-60.106f, 1401.015f, -19.969f); //ball position
            baseballminigame.rb.velocity = Vector3.zero;

            baseballminigame.rb.angularVelocity = Vector3.zero;
            // Y is frozen again, and rotation is frozen briefly while angular velocity is zeroed;
            // then the ball is tilted back to its serving angle.
            baseballminigame.rb.constraints = RigidbodyConstraints.FreezePositionY;  //stop the ball from falling through the ground. Freeze Y axis           
            baseballminigame.rb.freezeRotation = true;
            baseballminigame.rb.angularVelocity = Vector3.zero;
            baseballminigame.rb.freezeRotation = false;
            baseballminigame.ball.transform.rotation = Quaternion.Euler(-31.987f, 0f, 0f);
            // Swings stay blocked for two more seconds after the reset.
            StartCoroutine(CoolDown());
        }

        public IEnumerator HitCoolDown()
        {
            hitCoolDown = false;
            yield return new WaitForSeconds(2.2f);
            hitCoolDown = true;
        }

    }
}
