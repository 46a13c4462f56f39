/*
 * A separate die for the opponent with its own rigidbody. Update mirrors its velocity into
 * diceVelocity for RehabotDiceCheckZone, and the W key throws it from a fixed spot.
 * MoveRehabotDice throws it from code, and ResetDice parks it, kinematic, at its start position.
 */
using UnityEngine;

namespace Mibelia
{
    public class RehabotDice : MonoBehaviour
    {
        public BoardGame BoardGame;


        public Rigidbody rb;
        public Vector3 diceVelocity;

        // Start is called before the first frame update
        void Start()
        {
            // Starts kinematic so the die rests until a throw releases it.
            rb.isKinematic = true;
        }

        // Update is called once per frame
        void Update()
        {
            diceVelocity = rb.velocity;

            if (Input.GetKeyDown(KeyCode.W))
            {
                BoardGame.ChangeCameraTo3();
                // Int Random.Range gives 0 to 499 per axis, a smaller spin range than the player's
                // die.
                float dirx = Random.Range(0, 500);
                float diry = Random.Range(0, 500);
                float dirz = Random.Range(0, 500);
                rb.isKinematic = false;
                transform.position = new Vector3(-349.6f, 6.86f, -173.65f);
                transform.rotation = Quaternion.Euler(0, 0, 0);
                rb.AddForce(transform.up * 3000 * Time.deltaTime);
                rb.AddTorque(dirx, diry, dirz);
            }
        }

        public void MoveRehabotDice()
        {
            float dirx = Random.Range(0, 500);
            float diry = Random.Range(0, 500);
            float dirz = Random.Range(0, 500);
            rb.isKinematic = false;
            transform.rotation = Quaternion.Euler(0, 0, 0);
            rb.AddForce(transform.up * 2000);
            rb.AddTorque(dirx, diry, dirz);
        }

        public void ResetDice()
        {
            // Parking spot shared with die 1 in Dice.ResetDice.
            transform.position = new Vector3(-300.6f, 3.0f, -173.65f);
            rb.isKinematic = true;
        }
    }
}
