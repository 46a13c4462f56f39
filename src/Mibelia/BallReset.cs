/*
 * Counts handball throws from the ball's collisions. A hit on an object tagged Score gives 10
 * points and resets the ball at once. The first Wall or Goal hit starts a reset one second later.
 * Both paths decrement the minigame's throws, and the two flags stop one throw from being counted
 * twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Mibelia
{
    public class BallReset : MonoBehaviour
    {
        public HandBallMinigame HandBallMinigame;
        private bool hasBallTouchedWall = false;
        private bool throwCounted;

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag("Score"))
            {
                HandBallMinigame.ResetBall();
                HandBallMinigame.points += 10; 
                HandBallMinigame.throws--;
                // If a Wall or Goal hit already started the delayed reset, this marks the throw as
                // counted, so that pending reset skips its own reset and decrement.
                throwCounted = hasBallTouchedWall;
            }

            if (collision.gameObject.CompareTag("Wall") && !hasBallTouchedWall)
            {
                hasBallTouchedWall = true;
                StartCoroutine(BallResetDelay());
            }

            if (collision.gameObject.CompareTag("Goal") && !hasBallTouchedWall)
            {
                hasBallTouchedWall = true;
                StartCoroutine(BallResetDelay());
            }
        }

        private IEnumerator BallResetDelay()
        {
            yield return new WaitForSecondsRealtime(1f);
            if (!throwCounted)
            {
                HandBallMinigame.ResetBall();
                HandBallMinigame.throws--;
            }

            hasBallTouchedWall = false;
            throwCounted = false;
        }
    }
}
