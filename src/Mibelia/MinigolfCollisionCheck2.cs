/*
 * Handles trigger zones for the second-course ball (ball2) on each physics step of overlap. Aim
 * zones (EndPlace, StartPlace, BridgePlace) move and point the aim marker once ball2 has almost
 * stopped. EndPlace can also end the game after enough second-course plays. Two speed-boost zones
 * stop the ball, play effects, and then push it along -z. Leaving the second boost zone re-arms
 * the boost and shows a timed "Shoot!" notice. The Hole and EndGame zones score, sound, and end
 * the game once each, and SwitchCamAngle puts MinigolfCameraFollow2 into hole mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class MinigolfCollisionCheck2 : MonoBehaviour
    {
        public MinigolfMinigame minigolfminigame;
        bool lineAim = true;

        /// <summary>
        /// Limits the EndGame zone to one OnGameEnd call. This flag is separate from
        /// minigolfminigame.callgameend, which guards the EndPlace path.
        /// </summary>
        bool setonce = true;
        bool playaudioonce = true;
        bool setstarsonce = true;
        /// <summary>
        /// Lets the boost start-up (sound, particles, stop and push) run once per entry. The first
        /// boost zone clears it; exiting the second zone sets it again.
        /// </summary>
        bool stopballonce = true;

        /// <summary>
        /// Set 0.1 s after a boost starts and never cleared here, so every later overlapping step
        /// in either boost zone pushes the ball.
        /// </summary>
        bool pushball;
        //------------Part from the game handeler------------//
        public bool switchcamangle;
        /// <summary>
        /// Once ball2 has sunk, the EndPlace branch still moves the aim marker but no longer shows
        /// it.
        /// </summary>
        public bool ballinthehole;
        public GameObject lookatpoint;
        public GameObject holelookatppoint;
        public ParticleSystem particle;
        public AudioSource audiosource;
        public AudioClip boostsound;
        public SpeedTileAnimator speedtileanimator;
        public GameObject lookatbridge;

        public bool shootDenied = false;
        /// <summary>
        /// Gives the second boost zone one re-arm of stopballonce, which the first boost zone has
        /// already cleared, so its start-up sequence still plays.
        /// </summary>
        public bool setStopBallOnce;

        // Start is called before the first frame update
        void Start()
        {
            setStopBallOnce = true;
            shootDenied = false;

        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Zeroes ball2's velocity, then after 0.1 s of scaled time enables the continuous push in
        /// the boost zones.
        /// </summary>
        IEnumerator BallBoostSystem()
        {
            minigolfminigame.ball2.GetComponent<Rigidbody>().velocity = Vector3.zero;
            yield return new WaitForSeconds(0.1f);
            pushball = true;
        }

        IEnumerator PlayParticle()
        {

            // Moves the particle system to the ball's position at the moment of the boost, so the
            // effect plays where the boost began.
            particle.transform.position = minigolfminigame.ball2.transform.position;
            particle.Play();
            yield return new WaitForSeconds(1);

        }








        private void OnTriggerStay(Collider other)
        {
            if (other.gameObject.tag == "EndPlace") //Puts the arrow in the ball and makes the point visible
            {
                // Uses a tighter stop threshold (0.05) than the first course's 0.1.
                if (minigolfminigame.speed2 <= 0.05 && minigolfminigame.canshoot)

                {
                    if(minigolfminigame.callgameend == true)
                    {
                        // Ends the game only on the second course, after secondgameindex reaches
                        // 5, and callgameend makes that happen once.
                        if (minigolfminigame.issecondgameactive == true && minigolfminigame.secondgameindex >= 5)
                        {
                            if (minigolfminigame.speed2 <= 0.05)
                            {
                                minigolfminigame.OnGameEnd();
                                minigolfminigame.callgameend = false;
                            }
                        }
                    }
                    

                    if (lineAim == true)
                    {
                        minigolfminigame.throwpoint2.transform.position = minigolfminigame.ball2.transform.position;

                        if (!ballinthehole)
                        {

                            minigolfminigame.throwpoint2.gameObject.SetActive(true);
                        }

                        //minigolfminigame.throwpoint2 = Hole path in ball 
                        if (minigolfminigame.shotsleft > 0)
                        {
                            // The EndPlace zone aims at the hole with shot speed 3. StartPlace and
                            // BridgePlace don't set shotspeed, so they keep whatever value was set
                            // last.
                            minigolfminigame.throwpoint2.LookAt(holelookatppoint.transform);
                            minigolfminigame.shotspeed = 3;
                        }

                    }

                }
            }

            if (other.gameObject.tag == "StartPlace")
            {
                if (minigolfminigame.speed2 <= 0.05 && minigolfminigame.canshoot && lineAim)
                {
                    minigolfminigame.throwpoint2.transform.position = minigolfminigame.ball2.transform.position;
                    minigolfminigame.throwpoint2.gameObject.SetActive(true);
                    if (minigolfminigame.shotsleft > 0)
                    {
                        minigolfminigame.throwpoint2.LookAt(lookatpoint.transform);

                    }

                }
            }

            if (other.gameObject.tag == "BridgePlace")
            {
                if (minigolfminigame.speed2 <= 0.05 && minigolfminigame.canshoot && lineAim)
                {
                    minigolfminigame.throwpoint2.transform.position = minigolfminigame.ball2.transform.position;
                    minigolfminigame.throwpoint2.gameObject.SetActive(true);
                    if (minigolfminigame.shotsleft > 0)
                    {
                        minigolfminigame.throwpoint2.LookAt(lookatbridge.transform);

                    }

                }
            }


            //------------Part from the game handeler------------//

            
            

            if (other.gameObject.tag == "SpeedBoostArea")
            {

                // Logged and set on every overlapping step in a boost zone; only leaving the
                // second boost zone clears it.
                shootDenied = true;
                Debug.Log(shootDenied);


                speedtileanimator.enabled = true;

                // Hides the aim marker during the boost, so the player cannot aim while the ball
                // is being pushed.
                minigolfminigame.throwpoint2.gameObject.SetActive(false);
                if (stopballonce)
                {
                    
                        audiosource.PlayOneShot(boostsound);
                        StartCoroutine(PlayParticle());
                        StartCoroutine(BallBoostSystem());

                        stopballonce = false;
                    
                }

            

                if (pushball)
                {
                    // An impulse of 0.2 along world -z on each overlapping physics step; for
                    // example, 10 steps add a total impulse of 2 along -z.
                    minigolfminigame.ball2.GetComponent<Rigidbody>().AddForce(Vector3.back * 0.2f, ForceMode.Impulse);



                }

                minigolfminigame.notification.enabled = false;

            }


            if (other.gameObject.tag == "SecondSpeedBoostArea")
            {

                // Runs only on the first step in this zone. It lets the boost start-up below play
                // even though the first boost zone consumed stopballonce.
                if (setStopBallOnce) {
                    stopballonce = true;
                    setStopBallOnce = false;
                }

                shootDenied = true;
                Debug.Log(shootDenied);


                speedtileanimator.enabled = true;

                minigolfminigame.throwpoint2.gameObject.SetActive(false);
                if (stopballonce)
                {

                    audiosource.PlayOneShot(boostsound);
                    StartCoroutine(PlayParticle());
                    StartCoroutine(BallBoostSystem());

                    stopballonce = false;

                }



                if (pushball)
                {
                    minigolfminigame.ball2.GetComponent<Rigidbody>().AddForce(Vector3.back * 0.2f, ForceMode.Impulse);



                }

                minigolfminigame.notification.enabled = false;

            }

            if (other.gameObject.tag == "Hole")
            {
                if (setstarsonce)
                {

                    minigolfminigame.scoretextint += 30;
                    
                    setstarsonce = false;
                    // Slows the ball to 5% of its speed instead of stopping it; for example, 4
                    // units/s becomes 0.2.
                    minigolfminigame.ball2.GetComponent<Rigidbody>().velocity = minigolfminigame.ball2.GetComponent<Rigidbody>().velocity * 0.05f;

                    

                }
                // Set on every overlapping step, not only the first; it keeps the marker hidden in
                // the EndPlace branch.
                ballinthehole = true;
                minigolfminigame.throwpoint2.gameObject.SetActive(false);
                if (playaudioonce)
                {
                    minigolfminigame.audiosource.PlayOneShot(minigolfminigame.audioclip);
                    playaudioonce = false;

                }
            }


            // Ends the game the first time ball2 overlaps this zone, whatever the state of
            // secondgameindex.
            if (other.gameObject.tag == "EndGame"&& setonce == true)
            {

                minigolfminigame.OnGameEnd();
                setonce = false;
            }

            
            if (other.gameObject.tag == "SwitchCamAngle")
            {
                switchcamangle = true;

            }


        }

        /// <summary>
        /// Only leaving the second boost zone is handled; leaving the first leaves shootDenied true
        /// and the tile animator on.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.tag == "SecondSpeedBoostArea")
            {
               
                shootDenied = false;
                // Re-arms the boost start-up, so entering a boost zone again replays the sound,
                // particles and stop.
                stopballonce = true;

                speedtileanimator.enabled = false;

                StartCoroutine(SetNotificationWithDelay());
                
            }
        }

        /// <summary>
        /// Waits 1.3 s, then plays the can-shoot sound and shows "Shoot!" for 1.5 s, about 2.8 s
        /// after the ball leaves the zone.
        /// </summary>
        IEnumerator SetNotificationWithDelay()
        {
            yield return new WaitForSeconds(1.3f);
            audiosource.PlayOneShot(minigolfminigame.canShootClip);
            minigolfminigame.notification.text = "Shoot!";
            minigolfminigame.notification.enabled = true;

            yield return new WaitForSeconds(1.5f);
            minigolfminigame.notification.enabled = false;
        }
    }
}
