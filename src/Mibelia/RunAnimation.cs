/*
 * Sets the Walk and Run animator booleans from the PlayerController's follow speed during the Walk
 * and RockLift games. It also registers with the GestureManager for step-left and step-right
 * gestures and records when one completes, unless a UI overlay blocks movement.
 */
using UnityEngine;

namespace Mibelia{
    public class RunAnimation : MonoBehaviour, GestureListener
    {

        readonly int animationWalk = Animator.StringToHash("Walk");
        readonly int animationRun = Animator.StringToHash("Run");

        Animator animator;

        /// <summary>
        /// Separate start and stop thresholds give hysteresis, so a speed hovering near one value
        /// does not flicker between walk and run.
        /// </summary>
        readonly float runStartSpeed = 4;
        readonly float runStopSpeed = 3.5f;

        PlayerController playerController;
        float lastStepTime;
        bool running;

        void Start(){
            if (GestureManager.instance){
                GestureManager.instance.RegisterListener(this);
                GestureManager.instance.RegisterGesture(new StepLeftGesture());
                GestureManager.instance.RegisterGesture(new StepRightGesture());
            }
        }

        void OnDestroy(){
            if (GestureManager.instance){
                GestureManager.instance.RemoveListener(this);
            }
        }

        void Update(){
            if (!playerController){
                playerController = GetComponentInParent<PlayerController>();
            }

            if (!animator){
                animator = GetComponent<Animator>();
            }

            // A finished Walk game shows neither animation, even if the follow speed is still
            // above zero.
            if (playerController.game == Game.Walk && playerController.gameFinished){
                animator.SetBool(animationWalk, false);
                animator.SetBool(animationRun, false);
                return;
            }

            if (playerController.game != Game.Walk && playerController.game != Game.RockLift){
                animator.SetBool(animationWalk, false);
                animator.SetBool(animationRun, false);
                return;
            }

            // For example, at speed 3.8 a running player keeps running because 3.8 is above 3.5,
            // while a walking player keeps walking because 3.8 is not above 4. Walk additionally
            // needs a speed above 0.1.
            if (running){
                running = playerController.getFollowSpeed() > runStopSpeed;
            }else{
                running = playerController.getFollowSpeed() > runStartSpeed;
            }

            bool followVisible = playerController.getFollowSpeed() > 0.1f;
            bool followRun = running;
            bool followWalk = followVisible && !followRun;

            animator.SetBool(animationRun, followRun);
            animator.SetBool(animationWalk, followWalk);
        }
        public void OnGestureCompleted(GenericGesture gesture){
            // Gestures are ignored while an overlay blocks movement, so lastStepTime is not
            // updated then.
            if (UIController.instance && UIController.instance.IsOverlayBlockingMovement()){
                return;
            }

            switch (gesture.Name)
            {
                case "stepleft":
                    lastStepTime = Time.time;
                    break;
                case "stepright":
                    lastStepTime = Time.time;
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture){
        }
    }
}
