/*
 * Drives a program-selection menu built on a swipe view. Every frame it reads the UIProgramInfo
 * under the current slot, highlights the matching number image, and shows the play button only
 * while the swipe view is not animating. SelectProgram turns that slot's number into a Program
 * value, stores it in MibevikData, passes it to the PlayerController in the scene and sets the
 * shared UIProgramSelection.selected flag. Start registers this object and two hand-raise gestures
 * with GestureManager, and OnDestroy removes the listener; both gesture callbacks are empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Mibelia {

    public class UIMenuConceptGarrerio : MonoBehaviour, GestureListener {
        public UISwipeView swipeView;
        public List<Image> programNumbers;
        public Sprite numberDefaultSprite;
        public Sprite numberSelectedSprite;
        public float animDuration = 0.3f;
        public Animator playButtonAnimator;
        float animProgress;
        bool playActive = false;

        /// <summary>
        /// Clears the shared selection flag each time the menu is shown, so a selection made on an
        /// earlier visit does not carry over.
        /// </summary>
        private void OnEnable(){
            UIProgramSelection.selected = false;
            playActive = false;
        }

        private void Start(){
            GestureManager gm = GestureManager.instance;
            if(gm){
                gm.RegisterListener(this);
                
                gm.RegisterGesture(new RaiseLeftHandGesture());
                gm.RegisterGesture(new RaiseRightHandGesture());
            }
        }

        private void OnDestroy(){
            GestureManager gm = GestureManager.instance;
            if(gm){
                gm.RemoveListener(this);
            }
        }

        private void Update(){
            GameObject current = swipeView.GetCurrentSlot();
            UIProgramInfo prog = current.GetComponentInChildren<UIProgramInfo>();

            if(prog){
                // Every number image is reset first, so only the current slot's image ends up with
                // the selected sprite.
                foreach(Image programNumber in programNumbers){
                    programNumber.sprite = numberDefaultSprite;
                }

                // prog.number is 1-based. Number 1 highlights programNumbers[0] and number 4
                // highlights programNumbers[3].
                programNumbers[prog.number - 1].sprite = numberSelectedSprite;
            }

            playButtonAnimator.SetBool("Show", !swipeView.Animating);
        }
        public void SelectProgram() {
            // Selection is ignored while the swipe view reports its move instruction as visible.
            if(swipeView.MoveInstructionVisible()) return;

            GameObject current = swipeView.GetCurrentSlot();
            UIProgramInfo prog = current.GetComponentInChildren<UIProgramInfo>();
            if(!prog) return;

            int p = prog.number;
            Program program;
            // Numbers that are not defined in the Program enum log an error and fall back to
            // Program.Casual, so a program is always stored.
            if (System.Enum.IsDefined(typeof(Program), p))
                program = (Program)p;
            else {
                Debug.LogError("Unknown program value: " + p);
                program = Program.Casual;
            }
            MibevikData.Instance.program = program;
            Debug.Log("Selecting program " + program);
            PlayerController pc = FindObjectOfType<PlayerController>();
            if (pc == null) {
                Debug.LogError("Could not find player to set program");
            }
            else {
                pc.SetProgram(program);
            }
            // The flag is set and the play button's Select trigger fires even when no
            // PlayerController was found.
            UIProgramSelection.selected = true;
            playButtonAnimator.SetTrigger("Select");
        }

        public void OnGestureCompleted(GenericGesture gesture){
        }

        public void OnGestureEnded(GenericGesture gesture){
        }
    }
}
