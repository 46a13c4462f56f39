/*
 * Holds one character's display name, id, sprite or raw image and URL, and on click passes itself
 * to its UICharacterSelection as the current choice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia {
    /// <summary>
    /// Controls the data in icon prefabs
    /// </summary>
    public class UICharacterIcon : MonoBehaviour
    {
        public string characterName;
        public int characterId;
        public Image characterImage;
        public RawImage characterRawImage;
        public string characterUrl;

        public UICharacterSelection characterSelection;

        public void IconClicked()
        {
            characterSelection.ChangeSelection(this);
        }
    }
}
