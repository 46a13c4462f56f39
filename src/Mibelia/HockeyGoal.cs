/*
 * When the puck enters the goal trigger, this credits a goal to HockeyMinigame.
 */
using UnityEngine;

namespace Mibelia
{
    public class HockeyGoal : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }

        void OnTriggerEnter(Collider other)
        {
            Debug.Log("GOAL");
            FindObjectOfType<HockeyMinigame>().ScoreGoal();
            // Turning off its own collider limits each shot to one goal. HockeyMinigame.Reset
            // reads this collider to detect a miss, then turns it back on.
            GetComponent<BoxCollider>().enabled = false;
        }
    }
}
