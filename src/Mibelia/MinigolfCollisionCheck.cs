/*
 * Reacts to trigger zones that the first-course ball overlaps, checked by tag on each physics step
 * while overlapping. In the start and end zones, once the ball has almost stopped and shooting is
 * allowed, it moves the aim marker to the ball, shows it, and aims it at a set point with shot
 * speed 6. The Hole zone scores and stops the ball once, and plays a sound once. Other tags hand
 * over to the second course's camera or switch the follow camera into hole mode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mibelia
{
    public class MinigolfCollisionCheck : MonoBehaviour
    {
        public MinigolfMinigame minigolfminigame;
        /// <summary>
        /// Starts true and is not changed here, so the aim checks depend only on ball speed and
        /// canshoot.
        /// </summary>
        bool lineAim = true;
        /// <summary>
        /// Both flags make the hole reward and the hole sound happen on the first overlapping step
        /// only, not on every OnTriggerStay.
        /// </summary>
        bool setstarsonce = true;
        bool playaudioonce = true;
        public bool switchcamangle;
        public GameObject lookatpoint;
        public GameObject lookforwardpoint;
        // Start is called before the first frame update
        void Start()

        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        private void OnTriggerStay(Collider other)
        {
            if (other.gameObject.tag == "EndPlace")
            {


                // Speed 0.1 counts as stopped for this course; the second course uses 0.05.
                if (minigolfminigame.speed <= 0.1 && minigolfminigame.canshoot && lineAim)
                {
                    
                        minigolfminigame.throwpoint.transform.position = minigolfminigame.ball.transform.position;
                        minigolfminigame.throwpoint.gameObject.SetActive(true);
                    // The marker is moved and shown even with no shots left; only its aim and
                    // shotspeed depend on shotsleft.
                    if (minigolfminigame.shotsleft > 0)
                        {
                            minigolfminigame.throwpoint.LookAt(lookatpoint.transform.position);
                            minigolfminigame.shotspeed = 6;

                        }

                    
                }
            }

            if (other.gameObject.tag == "StartPlace")
            {

                if (minigolfminigame.speed <= 0.1 && minigolfminigame.canshoot && lineAim)
                {
                    
                    minigolfminigame.throwpoint.transform.position = minigolfminigame.ball.transform.position;
                    minigolfminigame.throwpoint.gameObject.SetActive(true);
                    if (minigolfminigame.shotsleft > 0)
                        {
                            minigolfminigame.throwpoint.LookAt(lookforwardpoint.transform.position);
                            minigolfminigame.shotspeed = 6;

                        }

                    

                }
            }


            //setting stars for first round
            if (other.gameObject.tag == "Hole")
            {
                if (setstarsonce)
                {

                    // Adds 30 once per hole; without setstarsonce, every physics step in the hole
                    // would add another 30.
                    minigolfminigame.scoretextint += 30;
                    
                    setstarsonce = false;

                    minigolfminigame.ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
                }
                // Runs on every overlapping step, unlike the guarded block above, and clears all
                // constraints of minigolfminigame.rb.
                minigolfminigame.rb.constraints = RigidbodyConstraints.None;
                
                if (playaudioonce)
                {
                    minigolfminigame.audiosource.PlayOneShot(minigolfminigame.audioclip);
                    playaudioonce = false;

                }
            }


            if (other.gameObject.tag == "LoadSecondLevel")
            {
                // Switches the active camera to the second course and sets the flag that
                // MinigolfCollisionCheck2 checks before it ends the game.
                minigolfminigame.issecondgameactive = true;
                minigolfminigame.firstcam.enabled = false;
                minigolfminigame.secondcam.enabled = true;
            }

            //------------Part from the game handeler------------//

            
            if (other.gameObject.tag == "SwitchCamAngle")
            {
                // Not reset here, so once the ball enters this zone, MinigolfCameraFollow stays in
                // hole mode.
                switchcamangle = true;

            }

        }

    }
}
