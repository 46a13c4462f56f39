/*
 * Reads results for the opponent's separate die. When RehabotDice reports exactly zero velocity, a
 * face collider from Side1 to Side6 inside this trigger is mapped to a number from 6 down to 1.
 * That number is printed, shown from the dice camera and applied through MoveRehabot, after which
 * the die is parked. Unlike DiceCheckZone, this zone never moves the player.
 */
using UnityEngine;

namespace Mibelia
{
    public class RehabotDiceCheckZone : MonoBehaviour
    {
        public BoardGame BoardGame;
        public RehabotDice RehabotDice;
        Vector3 diceVelocity;
        private int diceNumber;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Taken from RehabotDice each frame; its rigidbody is separate from the two in Dice.
            diceVelocity = RehabotDice.diceVelocity;

        }

        void OnTriggerStay(Collider col)
        {
            // Only an exactly zero velocity counts as settled.
            if (diceVelocity.x == 0f && diceVelocity.y == 0f && diceVelocity.z == 0f)
            {
                switch (col.gameObject.name)
                {
                    // Same mapping as DiceCheckZone: Side k moves the opponent 7 minus k squares,
                    // so Side5 moves 2; print logs that number.
                    case "Side1":
                        print("6");
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 6;
                        BoardGame.MoveRehabot(diceNumber);
                        // Parking keeps the die kinematic at its start spot until MoveRehabotDice
                        // or the W key throws it again.
                        RehabotDice.ResetDice();
                        break;
                    case "Side2":
                        print("5");
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 5;
                        BoardGame.MoveRehabot(diceNumber);
                        RehabotDice.ResetDice();
                        break;
                    case "Side3":
                        print("4");
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 4;
                        BoardGame.MoveRehabot(diceNumber);
                        RehabotDice.ResetDice();
                        break;
                    case "Side4":
                        print("3");
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 3;
                        BoardGame.MoveRehabot(diceNumber);
                        RehabotDice.ResetDice();
                        break;
                    case "Side5":
                        print("2");
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 2;
                        BoardGame.MoveRehabot(diceNumber);
                        RehabotDice.ResetDice();
                        break;
                    case "Side6":
                        print("1");
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 1;
                        BoardGame.MoveRehabot(diceNumber);
                        RehabotDice.ResetDice();
                        break;
                }
            }
        }
    }
}
