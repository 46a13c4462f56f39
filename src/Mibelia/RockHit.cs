using UnityEngine;
using PriteFen;
using Mibelia;

namespace Mibelia
{
    public class RockHit : MonoBehaviour
    {
        public UIMinigameCanvas UIMinigameCanvas;

        public SkiMiniGame skiMiniGame;

        public Animator animator;
        // Start is called before the first frame update
        void Start()
        {
            if (UIMinigameCanvas == null && UIController.instance != null)
            {
                UIMinigameCanvas = UIController.instance.GetMinigameCanvas();
            }
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        //When player hits the obstacle it spawns the hiteffect, plays the shake animation and hearts decrease by one
         private void OnTriggerEnter(Collider collision)
        {
            // Each entry into a Rock trigger costs one heart in both the UI and the game count, so
            // the two stay in step only while every loss goes through here.
            if (collision.CompareTag("Rock"))
            {
                UIMinigameCanvas.LoseHeart();
                skiMiniGame.hearts--;
                skiMiniGame.SpawnEffect();
                // The bool is set but never cleared in this class, so the shake animation stays on
                // unless the animator resets it.
                animator.SetBool("ShakeHorizontal", true);
                print (skiMiniGame.hearts);
            }

        }
    }
}
