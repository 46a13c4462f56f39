/*
 * Reads the result of a settled die. While the die tracked by Dice reports exactly zero velocity,
 * any face collider named Side1 to Side6 staying inside this trigger is mapped to a number. The
 * dice camera is then shown, and the number goes to BoardGame as a move for the player or the
 * opponent, depending on playerMoving. Afterwards, Dice.ResetDice parks the die at its start spot
 * and makes it kinematic.
 */
using UnityEngine;

namespace Mibelia
{
    public class DiceCheckZone : MonoBehaviour
    {
        public BoardGame BoardGame;
        public Dice Dice;
        /// <summary>
        /// Copied each frame from Dice, which in turn copies the current die's rigidbody velocity.
        /// </summary>
        Vector3 diceVelocity;
        private int diceNumber;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Velocity is sampled here in Update, while results are read in the physics trigger
            // callback, so the check uses the value from the latest frame.
            diceVelocity = Dice.diceVelocity;
           
        }

        void OnTriggerStay(Collider col)
        {
            // Only an exactly zero velocity counts as settled, so a die that is still sliding or
            // rocking slightly produces no result.
            if (diceVelocity.x == 0f && diceVelocity.y == 0f && diceVelocity.z == 0f)
            {
                // This is sided by, as player throws where the "cam2" is located, the side the camera is facing needs to be hardcoded to it or else the player will erroneously move forward when the side is not placed correctly
                switch (col.gameObject.name)
                {
                    // Side k yields 7 minus k: for example, Side1 gives 6 and Side4 gives 3.
                    case "Side1":
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 6;
                        // playerMoving is true during the player's throw and is cleared by
                        // MovePlayer1 just before it throws the opponent's die, so one zone serves
                        // both dice.
                        if (BoardGame.playerMoving)
                        {
                            BoardGame.MovePlayer(diceNumber);
                        } 
                        else
                        {
                            BoardGame.MoveRehabot(diceNumber);
                        }
                        // Parking the die ends this roll; the next ThrowDice makes it
                        // non-kinematic again.
                        Dice.ResetDice();
                        break;
                    case "Side2":
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 5;
                        if (BoardGame.playerMoving)
                        {
                            BoardGame.MovePlayer(diceNumber);
                        }
                        else
                        {
                            BoardGame.MoveRehabot(diceNumber);
                        }
                        Dice.ResetDice();
                        break;
                    case "Side3":
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 4;
                        if (BoardGame.playerMoving)
                        {
                            BoardGame.MovePlayer(diceNumber);
                        }
                        else
                        {
                            BoardGame.MoveRehabot(diceNumber);
                        }
                        Dice.ResetDice();
                        break;
                    case "Side4":
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 3;
                        if (BoardGame.playerMoving)
                        {
                            BoardGame.MovePlayer(diceNumber);
                        }
                        else
                        {
                            BoardGame.MoveRehabot(diceNumber);
                        }
                        Dice.ResetDice();
                        break;
                    case "Side5":
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 2;
                        if (BoardGame.playerMoving)
                        {
                            BoardGame.MovePlayer(diceNumber);
                        }
                        else
                        {
                            BoardGame.MoveRehabot(diceNumber);
                        }
                        Dice.ResetDice();
                        break;
                    case "Side6":
                        BoardGame.ChangeCameraTo2();
                        diceNumber = 1;
                        if (BoardGame.playerMoving)
                        {
                            BoardGame.MovePlayer(diceNumber);
                        }
                        else
                        {
                            BoardGame.MoveRehabot(diceNumber);
                        }
                        Dice.ResetDice();
                        break;
                }
            }
        }
    }
}
