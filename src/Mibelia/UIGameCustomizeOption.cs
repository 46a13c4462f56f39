/*
 * Holds the image, name and on/off state of one option; the option counts as on while its overlay
 * is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIGameCustomizeOption : MonoBehaviour
    {
        public Image customImage;

        public TextMeshProUGUI customName;

        /// <summary>
        /// An active overlay means the option is off, so every method here inverts the overlay's
        /// state.
        /// </summary>
        public GameObject enabledOverlay;

        public void EnableOption(bool enabled)
        {
            enabledOverlay.SetActive(!enabled);
        }

        public void ToggleOption()
        {
            enabledOverlay.SetActive(!enabledOverlay.activeSelf);
        }

        public bool IsActive()
        {
            return !enabledOverlay.activeSelf;
        }
    }
}
