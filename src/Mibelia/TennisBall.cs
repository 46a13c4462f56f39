/*
 * Passes ball trigger contacts to the tennis minigame, choosing the callback from the other
 * collider's tag: player, rock or gem.
 */
using UnityEngine;

namespace Mibelia
{
    public class TennisBall : MonoBehaviour
    {
        public TennisMinigame tennis;

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                tennis.BallNearPlayer();
            }
            if (other.CompareTag("Rock"))
            {
                tennis.BallMissed();
            }
            if (other.CompareTag("Gem"))
            {
                tennis.BallOtherEnd();
            }

        }
    }
}
