using UnityEngine;
using UnityEngine.UI;

namespace Mibelia {
    /// <summary>
    /// Controls the visual and logical aspect of an avatar icon.
    /// </summary>
    public class UIAvatarIcon : MonoBehaviour
    {
        public Image iconImage;
        public string iconName;
        public UIAvatarSelection avatarSelection;

        /// <summary>
        /// On click of an avatar icon, sets it as the selected one.
        /// </summary>
        public void IconClicked()
        {
            avatarSelection.ChangeSelection(this);
        }
    }
}
