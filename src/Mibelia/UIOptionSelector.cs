/*
 * Keeps an index into a string list, shows the current entry in optionText, and steps through the
 * list with wrap-around in both directions.
 */
using TMPro;
using UnityEngine;

namespace Mibelia
{
    public class UIOptionSelector : MonoBehaviour
    {
        public TextMeshProUGUI optionText;
        public string[] options;
        private int currentIndex = 0;

        void Awake()
        {
        }

        public string GetSelectionName()
        {
            // Returns null when there are no options or the index lies outside the current list.
            if (options != null && currentIndex >= 0 && currentIndex < options.Length)
            {
                return options[currentIndex];
            }
            return null;
        }

        public int GetSelection()
        {
            return currentIndex;
        }

        public void SetSelection(int index)
        {
            // Out-of-range indexes and a null list are ignored, keeping the old choice.
            if (options != null && index >= 0 && options.Length > index)
            {
                optionText.text = options[index];
                currentIndex = index;
            }
        }

        public void SetOptions(string[] options)
        {
            this.options = options;
            // A null or empty list is stored, but the old index and text stay in place.
            if (options != null && options.Length > 0)
            {
                optionText.text = options[0];
                currentIndex = 0;
            }
        }

        public void LeftButton()
        {
            if (options != null && options.Length > 0)
            {
                currentIndex--;
                // Stepping left from 0 wraps to the last entry: with three options, 0 becomes 2.
                if (currentIndex < 0)
                {
                    currentIndex = options.Length - 1;
                }

                optionText.text = options[currentIndex];
            }
        }

        public void RightButton()
        {
            if (options != null && options.Length > 0)
            {
                currentIndex++;
                // The modulo wraps the other way: with three options, 2 becomes 0.
                currentIndex = currentIndex % options.Length;

                optionText.text = options[currentIndex];
            }
        }
    }
}
