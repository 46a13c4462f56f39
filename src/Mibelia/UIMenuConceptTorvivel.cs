/*
 * Implements a second program-selection menu over a swipe view. Each frame it copies the current
 * slot's description, difficulty and number into the UI. A swipe-down from GestureManager or the
 * Up arrow key selects that program and starts a closing slide. Selection maps the number to
 * Program, falling back to Casual, stores it in MibevikData, forwards it to the PlayerController
 * and sets UIProgramSelection.selected. OnEnable resets the position and animation state, so the
 * menu starts from its rest pose each time it is shown again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Mibelia {

    public class UIMenuConceptTorvivel : MonoBehaviour{
        public UISwipeView swipeView;
        public float animDuration = 0.3f;
        public List<Image> stars;
        public TextMeshProUGUI description;
        public TextMeshProUGUI currentNumber;
        float animProgress;
        /// <summary>
        /// Once set, the panel slides down every frame until animProgress reaches 1. Only OnEnable
        /// clears it.
        /// </summary>
        bool closing = false;

        private void OnEnable(){
            UIProgramSelection.selected = false;
            closing = false;
            animProgress = 0f;
            // Puts the panel back at its rest position, because the closing slide leaves it at y =
            // -1920.
            transform.localPosition = new Vector2(0, 0);
        }

        private void Update(){
            GameObject current = swipeView.GetCurrentSlot();
            UIProgramInfo prog = current.GetComponentInChildren<UIProgramInfo>();

            if(prog){
                description.text = prog.description;
                SetDifficulty(prog.difficulty);   
                currentNumber.text = prog.number.ToString();

                GestureManager gm = GestureManager.instance;
                // Either input is enough: the swipeDown flag on GestureManager when an instance
                // exists, or the Up arrow key pressed this frame.
                if((gm && gm.swipeDown) || Input.GetKeyDown(KeyCode.UpArrow)) {
                    SelectProgram(prog.number);
                    closing = true;
                }
            }

            Animate();
        }

        /// <summary>
        /// Each star gets the remaining difficulty as its fill, and Image.fillAmount clamps to
        /// 0..1. For example, difficulty 2.5 over three stars gives fills 1, 1 and 0.5, and
        /// difficulty 0 leaves all stars empty.
        /// </summary>
        private void SetDifficulty(float difficulty){
            foreach(Image star in stars){
                star.fillAmount = difficulty;
                difficulty--;
            }
        }

        private void Animate(){
            if(closing){
                // Eases out with a quarter sine wave from y = 0 to y = -1920 over animDuration
                // unscaled seconds. At progress 0.5, sin(π/4) ≈ 0.707 puts the panel near -1358.
                // The position uses the progress from before this frame's increment, and clamping
                // holds it at -1920 once finished.
                float normalized = Mathf.Sin(animProgress * Mathf.PI * 0.5f);
                float heightMove = Mathf.Lerp(0f, -1920, normalized);
                transform.localPosition = new Vector2(0, heightMove);
                animProgress += Time.unscaledDeltaTime / animDuration;
                animProgress = Mathf.Clamp01(animProgress);
            }
        }
        
        private void SelectProgram(int prog) {
            Program p;
            // Unknown numbers log an error and select Program.Casual instead, so MibevikData
            // always receives a defined value.
            if (System.Enum.IsDefined(typeof(Program), prog))
                p = (Program)prog;
            else {
                Debug.LogError("Unknown program value: " + prog);
                p = Program.Casual;
            }
            MibevikData.Instance.program = p;
            Debug.Log("Selecting program " + p);
            PlayerController pc = FindObjectOfType<PlayerController>();
            if (pc == null) {
                Debug.LogError("Could not find player to set program");
            }
            else {
                pc.SetProgram(p);
            }
            UIProgramSelection.selected = true;
        }
    }
}
