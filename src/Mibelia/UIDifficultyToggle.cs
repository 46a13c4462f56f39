using UnityEngine;
using UnityEngine.UI;

namespace Mibelia {
    /// <summary>
    /// Defines a new toggle that will have a value.
    /// </summary>
    public class UIDifficultyToggle : MonoBehaviour
    {
        public UIOptionsPanel optionsPanel;

        private Toggle toggle;

        /// <summary>
        /// Starts gray so that every toggle looks off until its first value change.
        /// </summary>
        void Awake()
        {
            optionsPanel = FindObjectOfType(typeof(UIOptionsPanel)) as UIOptionsPanel;
            toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
            ToggleColor(false);
        }

        /// <summary>
        /// When toggled on, updates the difficulty value in avatar options in Options Panel.
        /// </summary>
        /// <param name="isOn">Is toggle on or not.</param>
        void OnToggleValueChanged(bool isOn)
        {
            // Only the toggle being turned on pushes its value, so switching within a group
            // updates the panel once rather than twice.
            ToggleColor(isOn);
            if (isOn)
            {
                optionsPanel.UpdateDifficultyValue();
            }
        }

        /// <summary>
        /// Controls the color of the toggle.
        /// </summary>
        /// <param name="isOn">Is toggle on or not.</param>
        void ToggleColor(bool isOn)
        {
            ColorBlock colors = toggle.colors;
            if (isOn)
            {
                colors.normalColor = Color.white;
                colors.highlightedColor = Color.white;
            }
            else
            {
                colors.normalColor = Color.gray;
                colors.highlightedColor = Color.gray;
            }
            toggle.colors = colors;
        }
    }
}
