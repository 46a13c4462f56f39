/*
 * Runs a carousel that lays items out in a row or column of equal slots and slides the selected
 * one to the origin. Input comes from GestureManager swipes, arrow keys, or completed
 * arm-extension gestures when swiping is off. Start wraps each item in a slot and adds copies at
 * both ends in loop mode. Move sets animateFrom and animateTo and resets animProgress, and
 * Animate, run from Update, eases positions toward the target or nudges them on half-swipes and
 * partial arm gestures. Carousels nested in slots take focus when their slot is selected, and move
 * instructions appear after ten idle seconds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia {
    public class UISwipeView : MonoBehaviour, GestureListener
    {
        public bool resizeContents = true;
        public bool swipe = true;
        public float animDuration = .2f;
        public Vector2 slotSize = new Vector2(200, 200);
        public float slotPadding = 50;
        public List<GameObject> items;
        public bool vertical;
        public bool focused = true;
        public bool loop;
        public int startSelection;
        List<GameObject> slots;
        bool moving;
        bool selected;
        /// <summary>
        /// In loop mode this indexes slots, which sit one ahead of items because of the leading
        /// copy.
        /// </summary>
        public int currentSelection;
        /// <summary>
        /// Loop bounds on slot indexes; Start sets loopMax to items.Count + 1, the slot holding the
        /// copy of the first item.
        /// </summary>
        int loopMin = 1;
        int loopMax = 4;
        Vector2 animateFrom = Vector2.zero;
        Vector2 animateTo = Vector2.zero;
        /// <summary>
        /// Runs from 0 to 1 over animDuration seconds; a value below 1 means a move is in progress
        /// and further moves are ignored.
        /// </summary>
        public float animProgress;
        float lastMoveTime;
        float instructionShowAfter = 10;

        UIMoveInstructions moveInstructions;

        public bool Animating
        {
            get { return animProgress < 1f; }
        }

        // Start is called before the first frame update
        void Start()
        {
            currentSelection = startSelection;
            slots = new List<GameObject>();
            //Populate items with looping
            if (loop)
            {
                // Loop mode needs at least two items: the last item is copied in front and the
                // first two after the end, e.g. items A B C D give slots D' A B C D A' B'.
                slots.Add(CreateSlot(Instantiate<GameObject>(items[items.Count - 1])));
            }
            for (int i = 0; i < items.Count; i++)
            {
                slots.Add(CreateSlot(items[i]));
            }
            if (loop)
            {
                slots.Add(CreateSlot(Instantiate<GameObject>(items[0])));
                slots.Add(CreateSlot(Instantiate<GameObject>(items[1])));
                loopMax = items.Count + 1;
                // Accounts for the leading copy so startSelection still names the same item.
                currentSelection += 1;
            }

            if (vertical)
            {
                // The offset is the negated position of the selected slot, so that slot lands at
                // the origin; vertical lists grow downward, so the sign flips.
                animateFrom = new Vector2(0, currentSelection * (slotSize.y + slotPadding));
                animateTo = new Vector2(0, currentSelection * (slotSize.y + slotPadding));
            }
            else
            {
                animateFrom = new Vector2(-currentSelection * (slotSize.x + slotPadding), 0);
                animateTo = new Vector2(-currentSelection * (slotSize.x + slotPadding), 0);
            }

            // Searches the parent's children, inactive ones included.
            moveInstructions = transform.parent.GetComponentInChildren<UIMoveInstructions>(true);
        }

        private void OnEnable()
        {
            // Re-enabling hides the instructions and restarts the idle timer; the listener and
            // both arm gestures are registered on every enable, and only the listener is removed
            // on disable.
            lastMoveTime = Time.unscaledTime;
            GestureManager gm = GestureManager.instance;

            if (moveInstructions)
            {
                moveInstructions.gameObject.SetActive(false);
            }

            if (gm)
            {
                gm.RegisterListener(this);
                gm.RegisterGesture(new ExtendLeftArmGesture());
                gm.RegisterGesture(new ExtendRightArmGesture());
            }
        }

        private void OnDisable()
        {
            GestureManager gm = GestureManager.instance;
            if (gm)
            {
                gm.RemoveListener(this);
            }
        }

        // Update is called once per frame
        void Update()
        {
            GestureManager gm = GestureManager.instance;
            // Without a GestureManager nothing here runs, keyboard input and animation included.
            if (!gm) return;

            // Show Move description instruction delay
            if (instructionShowAfter + lastMoveTime < Time.unscaledTime && moveInstructions && !moveInstructions.gameObject.activeSelf)
            {
                // Pushing lastMoveTime ten seconds ahead means that if the instructions are hidden
                // without a move, they reappear twenty seconds later; while they stay active, the
                // activeSelf check stops this from repeating.
                moveInstructions.gameObject.SetActive(true);
                moveInstructions.ShowProgramSelectionInstructions();
                lastMoveTime = Time.unscaledTime + instructionShowAfter;
            }

            if (focused)
            {
                if (swipe)
                {
                    if (vertical)
                    {
                        // A swipe up or the Down arrow advances to the next slot; horizontally, a
                        // left swipe or the Right arrow does.
                        if (gm.swipeUp || Input.GetKeyDown(KeyCode.DownArrow))
                        {
                            Move(1);
                        }
                     
                        if (gm.swipeDown || Input.GetKeyDown(KeyCode.UpArrow))
                        {
                            Move(-1);
                        }
                    }
                    else
                    {
                        if (gm.swipeLeft || Input.GetKeyDown(KeyCode.RightArrow))
                        {
                            Move(1);
                        }
                     
                        if (gm.swipeRight || Input.GetKeyDown(KeyCode.LeftArrow))
                        {
                            Move(-1);
                        }
                    }
                }
                else
                {
                    // With swiping off, Left and Right arrows move the selection whatever the
                    // orientation, and arm gestures arrive through OnGestureCompleted.
                    if (Input.GetKeyDown(KeyCode.RightArrow)) Move(1);
                    if (Input.GetKeyDown(KeyCode.LeftArrow)) Move(-1);
                }
                
            }

            // Animate runs every frame, even when unfocused, so positions keep settling.
            Animate();
        }

        // Creates basic slot layout around content
        GameObject CreateSlot(GameObject content)
        {
            GameObject slot = new GameObject("Slot");
            // A fresh GameObject has only a Transform, so a RectTransform is added to size the
            // slot.
            slot.transform.SetParent(transform);
            RectTransform slotRect = slot.GetComponent<RectTransform>();
            if (!slotRect)
            {
                slotRect = slot.AddComponent<RectTransform>();
            }
            slotRect.sizeDelta = slotSize;
            slotRect.localScale = Vector3.one;

            content.transform.SetParent(slotRect);
            RectTransform contentRect = content.GetComponent<RectTransform>();
            if (!contentRect)
            {
                contentRect = content.AddComponent<RectTransform>();
            }
            // Stretching the anchors to the slot's corners with zero offsets makes the content
            // fill the slot; otherwise the content keeps its own size with its pivot at the slot
            // origin.
            if (resizeContents)
            {
                contentRect.anchorMin = Vector2.zero;
                contentRect.anchorMax = Vector2.one;
                contentRect.offsetMin = Vector2.zero;
                contentRect.offsetMax = Vector2.zero;
                contentRect.localScale = Vector3.one;
            }
            else
            {
                contentRect.localPosition = Vector2.zero;
            }

            return slot;
        }

        void Move(int direction)
        {
            // Already moving
            if (animProgress < 1) return;

            // Set before the range check, so even a blocked move at either end restarts the idle
            // timer, though not one attempted mid-animation.
            lastMoveTime = Time.unscaledTime;

            int oldSelection = currentSelection;
            int newSelection = currentSelection + direction;
            // Without loop, this stops at the first and last slot.
            if (newSelection < 0 || newSelection >= slots.Count) return;

            // Wrapping jumps currentSelection to the matching copy and animates one step from it.
            // E.g. with four items, moving back from slot 1 (A) starts at slot 5 (A') and animates
            // to slot 4 (D), which looks identical. Moving forward past slot 5 restarts at slot 1
            // and animates to slot 2.
            if (loop && newSelection < loopMin)
            {
                currentSelection = loopMax;
                newSelection = loopMax - 1;
            }

            if (loop && newSelection > loopMax)
            {
                currentSelection = loopMin;
                newSelection = loopMin + 1;
            }

            // Focus passes from a carousel nested in the old slot to one nested in the new slot,
            // so input goes to the list on screen.
            UISwipeView oldSwipview = slots[oldSelection].GetComponentInChildren<UISwipeView>();
            if (oldSwipview)
            {
                oldSwipview.focused = false;
            }

            UISwipeView newSwipeview = slots[newSelection].GetComponentInChildren<UISwipeView>();
            if (newSwipeview)
            {
                newSwipeview.focused = true;
            }

            if (vertical)
            {
                animateFrom = new Vector2(0, currentSelection * (slotSize.y + slotPadding));
                animateTo = new Vector2(0, newSelection * (slotSize.y + slotPadding));
            }
            else
            {
                // E.g. a slot size of 200 and padding of 50 give a 250 step, so moving from 1 to 2
                // animates x from -250 to -500.
                animateFrom = new Vector2(-currentSelection * (slotSize.x + slotPadding), 0);
                animateTo = new Vector2(-newSelection * (slotSize.x + slotPadding), 0);
            }
            currentSelection = newSelection;

            animProgress = 0;
        }

        // Move to animate/Halfswipes
        void Animate()
        {
            GestureManager gm = GestureManager.instance;

            if (!gm) return;

            if (selected)
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    if (i != currentSelection) slots[i].SetActive(false);
                }
                float scale = 1f + (2.75f) * (animProgress) - (3.75f) * (animProgress * animProgress);
                transform.localScale = new Vector3(scale, scale, scale);
            }
            else
            {
                for (int i = 0; i < slots.Count; i++)
                {
                    // Each slot rests at its list offset plus the shared animateTo, which puts the
                    // selected slot at the origin, e.g. slot 3 with selection 2 rests at x 250.
                    Vector2 listOrderOffset = Vector2.zero;
                    if (vertical)
                    {
                        listOrderOffset = new Vector2(0, -i * (slotSize.y + slotPadding));
                    }
                    else
                    {
                        listOrderOffset = new Vector2(i * (slotSize.x + slotPadding), 0);
                    }

                    if (animProgress < 1)
                    {
                        // Sine easing starts fast and slows to rest at progress 1.
                        float curve = Mathf.Sin(animProgress * Mathf.PI * 0.5f);
                        slots[i].transform.localPosition = Vector2.Lerp(animateFrom + listOrderOffset, animateTo + listOrderOffset, curve);
                    }
                    // Animating from halfswipes
                    else if (swipe)
                    {
                        Vector2 animateOffset = Vector2.zero;
                        float offsetMagnitude = 50;
                        if (vertical)
                        {
                            // Half-swipes nudge every slot 50 units in that direction; if both
                            // flags are set, up wins over down and right over left.
                            if (gm.halfSwipeDown) animateOffset = Vector2.down * offsetMagnitude;
                            if (gm.halfSwipeUp) animateOffset = Vector2.up * offsetMagnitude;
                        }
                        else
                        {
                            if (gm.halfSwipeLeft) animateOffset = Vector2.left * offsetMagnitude;
                            if (gm.halfSwipeRight) animateOffset = Vector2.right * offsetMagnitude;
                        }

                        Vector2 swipeFrom = slots[i].transform.localPosition;
                        // Lerping by five times the frame time closes about 8% of the gap per
                        // frame at 60 fps, so slots settle smoothly and spring back once the
                        // half-swipe ends.
                        slots[i].transform.localPosition = Vector2.Lerp(swipeFrom, animateTo + listOrderOffset + animateOffset, Time.unscaledDeltaTime * 5);
                    }
                    else if (!vertical)
                    {
                        Vector2 animateOffset = Vector2.zero;
                        float offsetMagnitude = 50;

                        // Clamp to max 1, gesture can be active more than that
                        float leftArmProgress = Mathf.Clamp01(gm.GetGestureProgress("extendLeftArm"));
                        float rightArmProgress = Mathf.Clamp01(gm.GetGestureProgress("extendRightArm"));

                        // Threshold, only smoothly move if gesture changed over certain point
                        if (leftArmProgress > rightArmProgress && leftArmProgress > .7f)
                        {
                            // The left arm shifts slots right, previewing Move(-1); e.g. progress
                            // 0.8 gives a 40-unit nudge, while below 0.7 or at equal progress
                            // there is none.
                            animateOffset = Vector2.right * leftArmProgress * offsetMagnitude;
                        }

                        if (rightArmProgress > leftArmProgress && rightArmProgress > .7f)
                        {
                            animateOffset = Vector2.left * rightArmProgress * offsetMagnitude;
                        }

                        Vector2 swipeFrom = slots[i].transform.localPosition;
                        slots[i].transform.localPosition = Vector2.Lerp(swipeFrom, animateTo + listOrderOffset + animateOffset, Time.unscaledDeltaTime * 5);
                    }
                }
            }

            // Unscaled time keeps animations running while the game is paused; the clamp holds
            // progress at 1 when idle.
            animProgress += Time.unscaledDeltaTime / animDuration;
            animProgress = Mathf.Clamp01(animProgress);
        }

        // Convenience getter for selection animation
        public GameObject GetCurrentSlot()
        {
            // The index is into slots, so in loop mode the result can be a copy rather than the
            // original item.
            return slots[currentSelection];
        }

        // Convenience getter for minigame selection menu button focus
        public bool MoveInstructionVisible()
        {
            if (moveInstructions && moveInstructions.gameObject.activeSelf)
            {
                return true;
            }
            return false;
        }

        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Arm gestures only move focused horizontal carousels with swiping off; the left arm
            // selects the previous slot and the right arm the next.
            if (swipe) return;
            if (vertical) return;
            if (!focused) return;

            switch (gesture.Name)
            {
                case "extendLeftArm":
                    Move(-1);
                    Debug.Log("move");
                    break;
                case "extendRightArm":
                    Move(1);
                    Debug.Log("move");
                    break;
            }
        }

        public void OnGestureEnded(GenericGesture gesture)
        {
        }
    }
}
