/*
 * Holds two dice rigidbodies, index 0 for the player and 1 for the opponent, and throws whichever
 * one currentDiceRB selects. Each frame it copies that die's velocity into diceVelocity, which
 * DiceCheckZone polls to tell when the die has come to rest. ResetDice then parks the die at its
 * own starting spot.
 */
using UnityEngine;

namespace Mibelia
{
    public class Dice : MonoBehaviour
    {
        public BoardGame BoardGame;

        public Rigidbody[] rb;
        public int currentDiceRB;
        public Vector3 diceVelocity;

        // Start is called before the first frame update
        void Start()
        {
            // Both dice start kinematic so they stay still until thrown; rb therefore needs at
            // least two entries.
            rb[0].isKinematic = true;
            rb[1].isKinematic = true;
        }

        // Update is called once per frame
        void Update()
        {
            diceVelocity = rb[currentDiceRB].velocity;

            // Space throws the current die from the keyboard and switches to view 1.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                BoardGame.ChangeCameraTo1();

                float dirx = Random.Range(500, 2000); // choosing does random rotation in the dice when thrown
                float diry = Random.Range(500, 2000);
                float dirz = Random.Range(500, 2000);
                rb[currentDiceRB].isKinematic = false;
                transform.rotation = Quaternion.Euler(0, 0, 0);
                rb[currentDiceRB].AddForce(transform.up * 2000);
                rb[currentDiceRB].AddTorque(dirx, diry, dirz);
            }
        }

        public void ThrowDice()
        {
            // Random.Range with int bounds returns 500 to 1999 per axis, giving each throw a
            // different spin; the upward force is fixed at 2000.
            float dirx = Random.Range(500, 2000); // choosing does random rotation in the dice when thrown
            float diry = Random.Range(500, 2000);
            float dirz = Random.Range(500, 2000);
            rb[currentDiceRB].isKinematic = false;
            transform.rotation = Quaternion.Euler(0, 0, 0);

            rb[currentDiceRB].AddForce(transform.up * 2000);
            rb[currentDiceRB].AddTorque(dirx, diry, dirz);
        }

        public void ResetDice()
        {
            // Each die has its own parking spot, and making it kinematic again holds it there
            // until the next throw.
            if (currentDiceRB == 0)
            {
                rb[currentDiceRB].transform.position = new Vector3(-612f, 3.0f, -173.65f);
                rb[currentDiceRB].isKinematic = true;
            }
            else
            {
                rb[currentDiceRB].transform.position = new Vector3(-300.6f, 3.0f, -173.65f);
                rb[currentDiceRB].isKinematic = true;
            }
        }
    }
}
