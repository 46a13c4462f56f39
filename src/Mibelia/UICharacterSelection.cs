/*
 * Controls the character selection panel, whose grid holds built-in icons and icons that carry a
 * URL. On the first OnEnable in a run, a saved character id is confirmed at once without showing
 * the panel. After that, the panel opens with the saved icon selected after a short delay.
 * ChangeSelection copies an icon's id and URL into the fields and shows the delete button only for
 * URL icons. SelectAvatar saves the id, hands id and URL to MibevikData and copies the icon's
 * image to the main menu. DeleteAvatar removes a URL icon and rewrites the saved URL list and ids.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using ReadyPlayerMe;

namespace Mibelia
{
    /// <summary>
    /// Selects the player character shown in the main menu.
    /// Characters can be created with Ready Player Me
    /// </summary>
    public class UICharacterSelection : MonoBehaviour
    {
        public GameObject gridLayout;
        public Transform selectionBorder;
        public GameObject selectionGrid;
        public UIReadyPlayerMe readyPlayerMe;
        public int characterId;
        public string characterUrl;
        public TextMeshProUGUI selectionNameText;
        public List<UICharacterIcon> readyPlayerMeIcons;
        /// <summary>
        /// Static, so the automatic confirm happens once per run; later enables show the panel
        /// instead.
        /// </summary>
        public static bool canSkip = true;

        public GameObject deleteButton;
        public GameObject addButton;

        public UICharacterIcon selected;

        private void OnEnable()
        {
            int savedCharacterId = PlayerPrefs.GetInt("RehabooCharacterId", 0);
            // The id is used as a child index in the grid, so a saved 2 selects the third icon.
            if(savedCharacterId > -1 && canSkip)
            {
                canSkip = false;
                // ChangeSelection must run before SelectAvatar so that characterId and selected
                // are set.
                ChangeSelection(gridLayout.transform.GetChild(savedCharacterId).GetComponent<UICharacterIcon>());
                SelectAvatar();
            }
            else
            {
                transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(false);
                StartCoroutine(SelectDelayed(savedCharacterId));
            }
        }

        public void OpenCharacterSelection()
        {
            transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(false);
            gameObject.SetActive(true);
            selectionGrid.SetActive(false);
            ChangeSelection(gridLayout.transform.GetChild(0).GetComponent<UICharacterIcon>());
        }

        /// <summary>
        /// Returns to main menu.
        /// </summary>
        public void SkipCharacterSelection()
        {
            transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(true);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Changes the selected icon.
        /// </summary>
        /// <param name="icon">Icon of the selection</param>
        public void ChangeSelection(UICharacterIcon icon)
        {
            selectionBorder.position = icon.transform.position;
            selected = icon;
            characterId = icon.characterId;
            characterUrl = icon.characterUrl;
            selectionNameText.text = icon.characterName;
            // Built-in icons have an empty URL and cannot be deleted.
            if(characterUrl.Length > 0)
            {
                deleteButton.SetActive(true);
            }
            else
            {
                deleteButton.SetActive(false);
            }

        }

        /// <summary>
        /// Selects an avatar and hides the panel.
        /// </summary>
        public void SelectAvatar()
        {
            // A negative id leaves the panel open and stores nothing.
            if (characterId > -1)
            {
                PlayerPrefs.SetInt("RehabooCharacterId", characterId);
                PlayerPrefs.Save();
                MibevikData.characterId = characterId;
                MibevikData.readyPlayerMeUrl = characterUrl;
                Debug.Log("Player character set to: " + characterId);
                transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(true);
                gameObject.SetActive(false);
                transform.parent.GetComponent<UIStartMenu>().ShowLeaderboard();
                UIMainMenu mainMenu = transform.parent.GetComponent<UIStartMenu>().mainMenu.GetComponent<UIMainMenu>();
                // URL icons show their picture on a RawImage, and built-in ones on an Image, so
                // only the matching main-menu image is turned on.
                if (selected.characterRawImage != null)
                {
                    mainMenu.characterRawImage.texture = selected.characterRawImage.texture;
                    mainMenu.characterRawImage.gameObject.SetActive(true);
                    mainMenu.characterImage.gameObject.SetActive(false);
                }
                else
                {
                    mainMenu.characterImage.sprite = selected.characterImage.sprite;
                    mainMenu.characterImage.gameObject.SetActive(true);
                    mainMenu.characterRawImage.gameObject.SetActive(false);
                }
            }
        }

        public void DeleteAvatar()
        {
            Destroy(selected.gameObject);
            // Clears the three ReadyPlayerMe_ slots and rewrites the remaining URLs from 0 in grid
            // order. IDs are renumbered to sibling indices; Destroy is deferred, so icons after the
            // deleted one are shifted down by one.
            for (int i = 0; i < 3; i++)
            {
                PlayerPrefs.DeleteKey("ReadyPlayerMe_" + i);
            }
            int index = 0;
            foreach (Transform child in gridLayout.transform)
            {
                UICharacterIcon characterIcon = child.GetComponent<UICharacterIcon>();
                if (characterIcon != null && characterIcon != selected && characterIcon.characterUrl.Length > 0)
                {
                    // With the deleted icon at sibling 2, an icon at sibling 4 gets id 3, while an
                    // icon at sibling 1 keeps id 1.
                    characterIcon.characterId = child.GetSiblingIndex() > selected.transform.GetSiblingIndex() ? child.GetSiblingIndex() - 1 : child.GetSiblingIndex();
                    PlayerPrefs.SetString("ReadyPlayerMe_" + index, characterIcon.characterUrl);
                    index++;
                }
            }
            int savedCharacterId = PlayerPrefs.GetInt("RehabooCharacterId", 0);
            // The saved id moves down with the shift: saved 3 after deleting id 2 becomes 2, and
            // saving the deleted id itself moves it to the icon before it.
            if (savedCharacterId >= selected.characterId)
            {
                PlayerPrefs.SetInt("RehabooCharacterId", savedCharacterId - 1);
            }
            PlayerPrefs.Save();
            // Freeing a slot allows another character to be added.
            addButton.SetActive(true);
            // Selects the icon just before the deleted one in the grid.
            ChangeSelection(gridLayout.transform.GetChild(selected.characterId-1).GetComponent<UICharacterIcon>());
        }
 
        private IEnumerator SelectDelayed(int index)
        {
            // A negative saved id falls back to the first icon.
            if(index < 0)
            {
                index = 0;
            }
            // The delay gives the grid's layout time to place the icons before the border is
            // moved.
            yield return new WaitForSeconds(0.01f);
            ChangeSelection(gridLayout.transform.GetChild(index).GetComponent<UICharacterIcon>());
        }


    }
}
