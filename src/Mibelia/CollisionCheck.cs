using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Checks if car has collided with wall (obstacle) and ends the game.
/// Adds points if the car has driven through checkpoint,
/// Also speeds up or slows down the car if driving over specife points
/// </summary>
namespace Mibelia{
/// <summary>
/// Sits on the car and routes wall hits, the finish, checkpoints and speed zones to the
/// DrivingMinigame it references.
/// </summary>
public class CollisionCheck : MonoBehaviour
{
    /// <summary>
    /// Keeps the crash sound from repeating when the car touches several walls or the same wall
    /// again.
    /// </summary>
    private bool playaudioonce = true;
    public bool gameended;
    public DrivingMinigame drivingminigame;
    public AudioSource audiosource;
    public AudioClip checkpointsound;
    public AudioClip obstaclesound;
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
    private void OnCollisionEnter(Collision collision)
    {
        // All three end tags stop the car and go through OnGameEnd; only the wall and obstacle
        // tags play the crash sound.
        if (collision.gameObject.tag == "GameEndCollision")
        { 
            drivingminigame.car.GetComponent<Rigidbody>().velocity=Vector3.zero;
            if (playaudioonce)
            {
                audiosource.PlayOneShot(obstaclesound);
                playaudioonce = false;
            }
            gameended = true;
            drivingminigame.minigamecanvas.OpenEndScreen("");
            drivingminigame.OnGameEnd();

        }
        if (collision.gameObject.tag == "EndGame")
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

        if (other.gameObject.tag == "AddPoint")
        {
            //Add points if driving through importat points (checkpoint)
            StartCoroutine(PrintNotification());
            audiosource.PlayOneShot(checkpointsound);
        }
        if (other.gameObject.tag == "SlowDown")
        {
            //Slows down the car
            drivingminigame.speedd = 90f;
            // Cuts the current speed at once to 40 percent, e.g. 20 to 8, on top of the lower
            // motor torque.
            drivingminigame.rb.velocity = drivingminigame.rb.velocity*0.4f;
        }

        if (other.gameObject.tag == "SpeedUp")
        {
            //Speeds up the car
            drivingminigame.speedd = 170;
        }
    }

        //+10 points indication after driving through the checkpoint
        IEnumerator PrintNotification()
        {
            // The 10 points are added only after the 2.5 second notice ends, so a game ending
            // sooner loses them when its coroutines are stopped.
            drivingminigame.notification.text = ("+10 Points").ToString();
            drivingminigame.notification.enabled = true;

            yield return new WaitForSeconds(2.5f);
            drivingminigame.notification.enabled = false;
            drivingminigame.scoretextint += 10;
        }
    }
}
