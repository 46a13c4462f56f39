/*
 * Handles the car's contacts in the lap-based driving minigame. End-tagged or obstacle collisions
 * freeze the car's rigidbody, play the obstacle sound at most once and hand over to
 * FasterDrivingMinigame.OnGameEnd. Trigger zones count laps, add 10 points at checkpoints
 * immediately, and start coroutines that scale drivingminigame.rb's velocity in 0.1 s real-time
 * steps to slow the car down or speed it up. The medium slowdown works only after an extra boost
 * has finished.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Checks if car has collided with wall (obstacle) and ends the game (if this happens).
/// Adds score and speeds up, slows down the car.
/// </summary>
namespace Mibelia{
public class FasterCollisionCheck : MonoBehaviour
{
    public bool gameended;
    //Checks if player has completed three laps
    public int lapcount;
    /// <summary>
    /// Limits the obstacle sound to the first end or obstacle collision in this component's
    /// lifetime.
    /// </summary>
    private bool playaudioonce = true;
    public FasterDrivingMinigame drivingminigame;
    public AudioSource audiosource;
    public AudioClip checkpointsound;
    public AudioClip obstaclesound;
    /// <summary>
    /// Set when an extra boost finishes; SlowDownSmoothlyMedium does nothing while it is false.
    /// </summary>
    public bool xtraBoostActive;
    // Start is called before the first frame update
    private void Start()
    {
        lapcount = 0;
    }

    // Update is called once per frame
    private void Update()
    {
    }
    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "GameEndCollision")
        {
            drivingminigame.car.GetComponent<Rigidbody>().velocity = Vector3.zero;
            if (playaudioonce)
            {
                audiosource.PlayOneShot(obstaclesound);
                playaudioonce = false;
            }

            gameended = true;
            drivingminigame.minigamecanvas.OpenEndScreen("");
            drivingminigame.OnGameEnd();
        }
        if (collision.gameObject.tag == "End")
        {
            drivingminigame.car.GetComponent<Rigidbody>().velocity = Vector3.zero;
            gameended = true;
            drivingminigame.minigamecanvas.OpenEndScreen("");
            drivingminigame.OnGameEnd();

        }
        if (collision.gameObject.tag == "Obstacle")
        {
            drivingminigame.car.GetComponent<Rigidbody>().velocity = Vector3.zero;
            if (playaudioonce)
            {
                audiosource.PlayOneShot(obstaclesound);
                playaudioonce = false;
            }
            gameended = true;
            drivingminigame.minigamecanvas.OpenEndScreen("");
            drivingminigame.OnGameEnd();

        }
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "EndPlace")     //Checkpoint
        {
            // The game ends when the third EndPlace trigger is entered; further entries take
            // lapcount past 3 and do not end it again.
            lapcount++;
            if (lapcount == 3)   //Three laps
            {

                drivingminigame.OnGameEnd();                //Ends the game (with scores)
            }
        } 
        if (other.gameObject.tag == "Checkpoint")
        {
            // Points are added at once, with no notification delay.
            drivingminigame.scoretextint += 10;

            audiosource.PlayOneShot(checkpointsound);
        }
        // Overlapping zones start independent coroutines whose velocity factors multiply together.
        if (other.gameObject.tag == "SlowDownSoft")
        {


            StartCoroutine(SlowDownSmoothlySoft());



        }

        if (other.gameObject.tag == "SlowDownMedium")
        {

            StartCoroutine(SlowDownSmoothlyMedium());
        }
        if (other.gameObject.tag == "SlowDownHard")
        {

            StartCoroutine(SlowDownSmoothlyHard());
        }
        if (other.gameObject.tag == "SlowDownHardExtra")
        {

            StartCoroutine(SlowDownSmoothlyHard());
        }

        if (other.gameObject.tag == "SpeedUp")
        {

            StartCoroutine(SpeedUpSmoothly());
        }
        if (other.gameObject.tag == "SpeedUpExtra")
        {
                     

                StartCoroutine(ExtraSpeedUpSmoothly());
            
                      
           
        }
    }

    /// <summary>
    /// Each pass divides the velocity by 1.06, then waits 0.1 s of real time. smoothTime goes 0,
    /// 0.09 … 0.36, so five passes cut the speed to about 75% (1/1.06^5).
    /// </summary>
    public IEnumerator SlowDownSmoothlySoft()
    {
        float smoothTime = 0;
        while (smoothTime <= 0.4f)
        {
            drivingminigame.rb.velocity = drivingminigame.rb.velocity / 1.06f;

            yield return new WaitForSecondsRealtime(0.1f);
            smoothTime += 0.09f;
        }
    }
    public IEnumerator SlowDownSmoothlyMedium()
    {
        float smoothTime = 0;
        if (xtraBoostActive)
        {
            while (smoothTime <= 0.4f)
            {
                drivingminigame.rb.velocity = drivingminigame.rb.velocity / 1.13f;

                yield return new WaitForSecondsRealtime(0.1f);
                smoothTime += 0.1f;
            }
        }
        
    }
    /// <summary>
    /// Six passes (smoothTime 0 to 0.35 in 0.07 steps) at 1/1.14 each leave about 46% of the
    /// velocity; SlowDownHardExtra zones use this same coroutine.
    /// </summary>
    public IEnumerator SlowDownSmoothlyHard()
    {
        float smoothTime = 0;
        while (smoothTime <= 0.4f)
        {
            drivingminigame.rb.velocity = drivingminigame.rb.velocity / 1.14f;

            yield return new WaitForSecondsRealtime(0.1f);
            smoothTime += 0.07f;
        }
    }
    public IEnumerator ExtraSlowDownSmoothlyHard()
    {
        float smoothTime = 0;
        while (smoothTime <= 0.4f)
        {
            drivingminigame.rb.velocity = drivingminigame.rb.velocity / 1.17f;

            yield return new WaitForSecondsRealtime(0.1f);
            smoothTime += 0.067f;
        }
    }
    public IEnumerator SpeedUpSmoothly()
    {
        float smoothTime = 0;

        while (smoothTime <= 0.4f)
        {
            drivingminigame.rb.velocity = drivingminigame.rb.velocity * 1.05f;

            yield return new WaitForSecondsRealtime(0.1f);
            smoothTime += 0.08f;
        }

    }
    public IEnumerator ExtraSpeedUpSmoothly()
    {
        float smoothTime = 0;

        while (smoothTime <= 0.4f)
        {
            // Multiplies the velocity by 1.17 per pass, then sets xtraBoostActive so medium
            // slowdown zones start working.
            drivingminigame.rb.velocity = drivingminigame.rb.velocity * 1.17f;

            yield return new WaitForSecondsRealtime(0.1f);
            smoothTime += 0.1f;
        }
        xtraBoostActive = true;

    }
    }
 
}
