/*
 * Two-level swipe menu: a left swipe or the right arrow moves from categories to the selected
 * category's mode view, and a second one starts the game by hiding this menu.
 */
using UnityEngine;

namespace Mibelia
{
    public class UIMenuConcept : MonoBehaviour
    {
        public UISwipeView categories;
        public UISwipeView[] modes;

        MenuState state;

        void Start()
        {

        }

        void Update()
        {
            GestureManager gesture = GestureManager.instance;

            if (!gesture)
            {
                return;
            }

            if (gesture.swipeLeft || Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (state == MenuState.Categories)
                {
                    state = MenuState.Modes;
                    // All mode views are hidden first, so only the chosen one stays active.
                    foreach (UISwipeView mode in modes)
                    {
                        if (mode)
                        {
                            mode.gameObject.SetActive(false);
                        }
                    }
                    // The category selection indexes modes; an empty slot starts the game at once.
                    UISwipeView selectedMode = modes[categories.currentSelection];
                    if (selectedMode)
                    {
                        selectedMode.gameObject.SetActive(true);
                    }
                    else
                    {
                        StartGame();
                    }
                }
                else if (state == MenuState.Modes)
                {
                    StartGame();
                }
            }
        }

        private void StartGame()
        {
            gameObject.SetActive(false);
        }
    }
}
