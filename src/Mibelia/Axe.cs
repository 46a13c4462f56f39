/*
 * Passes split, chop-finish and sound calls on to the assigned WoodcuttingMinigame and holds no
 * state itself.
 */
using UnityEngine;

namespace Mibelia
{
    public class Axe : MonoBehaviour
    {
        [SerializeField] private WoodcuttingMinigame game;

        public void SplitWood() {
            game.SplitLog();
        }

        public void FinishChop() {
            game.FinishChop();
        }

        public void PlaySound() {
            game.PlayChopSound();
        }
    }
}
