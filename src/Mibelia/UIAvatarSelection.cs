/*
 * Lets the player pick an anonymous avatar icon, or skips the choice when one is already saved in
 * PlayerPrefs. When nothing is saved, Start or OpenAvatarSelection shows a spinning loader and
 * asks the network for all scores at the location, with InitAvatarGrid as the callback.
 * InitAvatarGrid gathers the avatars already in use, fills the icon grid and selects the first
 * icon after a short delay. ChangeSelection builds the avatar string, adding a "#" and a
 * four-digit number when duplicates are allowed, and SelectAvatar saves it and returns to the main
 * menu. TranslateAvatarName turns such strings into display names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using PriteFen;


namespace Mibelia {
    /// <summary>
    /// Controls the avatar selection panel.
    ///
    /// An avatar saved in PlayerPrefs skips the selection.
    ///
    /// Add new avatars to the images/avatars folder and name them according to the level result script
    /// translations and to correspond with the TranslateAvatarName dictionary.
    /// </summary>
    public class UIAvatarSelection : MonoBehaviour
    {
        public GameObject gridLayout;
        public UIAvatarIcon[] icons;
        public Transform selectionBorder;
        public Transform loadingImage;
        public GameObject selectionGrid;
        /// <summary>
        /// Avatar string built by ChangeSelection; empty means SelectAvatar does nothing.
        /// </summary>
        public string anonAvatar;
        public TextMeshProUGUI selectionNameText;
        public string iconFolder;
        public string[] iconNames;
        public UIAvatarIcon selected;

        private readonly string playerPrefsAvatar = "RehabooAvatar";
        /// <summary>
        /// Highest number seen after "#" for each avatar name in the scores, filled by
        /// InitAvatarGrid.
        /// </summary>
        private Dictionary<string,int> avatarUsers;

        void Start()
        {
            string avatar = PlayerPrefs.GetString(playerPrefsAvatar, "");
            // A saved avatar is reused as is, and the grid is never loaded.
            if (avatar != "")
            {
                MibevikData.anonymousAvatar = avatar;
                Debug.Log("Player avatar set to: " + avatar);
                transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(true);
                gameObject.SetActive(false);
                transform.parent.GetComponent<UIStartMenu>().ShowLeaderboard();
            }
            else
            {
                // The grid stays hidden and the loader spins until InitAvatarGrid runs.
                selectionGrid.SetActive(false);
                loadingImage.gameObject.SetActive(true);
                anonAvatar = "";
                selectionNameText.text = "";
                Network.instance.GetAllScores(MibevikData.locationId, InitAvatarGrid);
            }
        }

        void Update()
        {
            if(loadingImage.gameObject.activeSelf)
            {
                // Turns the loader 180 degrees per second while it is shown.
                loadingImage.Rotate(Vector3.forward * 180 * Time.deltaTime);
            }
        }

        public void OpenAvatarSelection()
        {
            transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(false);
            gameObject.SetActive(true);
            selectionGrid.SetActive(false);
            loadingImage.gameObject.SetActive(true);
            anonAvatar = "";
            selectionNameText.text = "";
            Network.instance.GetAllScores(MibevikData.locationId, InitAvatarGrid);
        }

        public void SkipAvatarSelection()
        {
            transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(true);
            gameObject.SetActive(false);
        }

        public void ChangeSelection(UIAvatarIcon icon)
        {
            selectionBorder.position = icon.transform.position;
            selected = icon;
            // With duplicates allowed, a number one past the highest in use is added: if
            // avatarUsers["Cat"] is 3 the result is "Cat#0004", shown as "Cat 4".
            if (MibevikData.avatarDuplicatesAllowed) {
                if (avatarUsers != null && avatarUsers.ContainsKey(icon.iconName))
                {
                    anonAvatar = icon.iconName + "#" + (avatarUsers[icon.iconName] + 1).ToString("D4");
                     selectionNameText.text = TranslateAvatarName(anonAvatar);
                }
                else
                {
                    // Names never seen with a number start at "#0001", including names used in
                    // scores without "#".
                    anonAvatar = icon.iconName + "#" + 1.ToString("D4");
                    selectionNameText.text = TranslateAvatarName(anonAvatar);
                }
            }
            else
            {
                anonAvatar = icon.iconName;
                selectionNameText.text = TranslateAvatarName(icon.iconName);
            }
        }

        public void SelectAvatar()
        {
            // Ignores the confirm until ChangeSelection has built a non-empty avatar string.
            if (anonAvatar != null && anonAvatar.Length > 0)
            {
                PlayerPrefs.SetString(playerPrefsAvatar, anonAvatar);
                PlayerPrefs.Save();
                MibevikData.anonymousAvatar = anonAvatar;
                Debug.Log("Player avatar set to: " + anonAvatar);
                transform.parent.GetComponent<UIStartMenu>().mainMenu.SetActive(true);
                gameObject.SetActive(false);
                transform.parent.GetComponent<UIStartMenu>().ShowLeaderboard();
            }
        }

        /// <summary>
        /// Creates the avatar grid using icons in the images/avatars folder.
        /// Removes the avatars that are already in use (unless avatarDuplicatesAllowed is set to true).
        /// </summary>
        private void InitAvatarGrid(QueryResponse response)
        {
            List<string> avatars = new List<string>();
            // Rebuilt on each load so counts from an earlier response do not linger.
            avatarUsers = new Dictionary<string, int>();

            // With no scores, every icon is treated as unused.
            if(response == null || response.data == null || response.data.scores == null)
            {
                Debug.Log("No response, cannot check which icons are used");
            }
            else
            {
                for (int i = 0; i < response.data.scores.Length; i++)
                {
                    string avatar = response.data.scores[i].anonymousAvatar;
                    if (avatar != null && avatar.Length > 0)
                    {
                        string avatarName;
                        // For "Cat#0002" and "Cat#0005" the name is "Cat" and avatarUsers keeps 5;
                        // a part after "#" that does not parse is not counted, though the name is
                        // still marked as used.
                        if (avatar.Contains("#"))
                        {
                            avatarName = avatar.Substring(0, avatar.IndexOf('#'));
                            int number;
                            if (int.TryParse(avatar.Substring(avatar.IndexOf('#') + 1), out number))
                            {
                                if (!avatarUsers.ContainsKey(avatarName))
                                {
                                    avatarUsers[avatarName] = number;
                                }
                                else
                                {
                                    if (avatarUsers[avatarName] < number)
                                    {
                                        avatarUsers[avatarName] = number;
                                    }
                                }
                            }
                        }
                        else
                        {
                            avatarName = avatar;
                        }
                        // Each used name is listed once; names without "#" are listed here but get
                        // no entry in avatarUsers.
                        if (!avatars.Contains(avatarName))
                        {
                            avatars.Add(avatarName);
                        }
                    }
                }
            }

            iconNames = SpriteCache.instance.GetIconNames();
            if (!MibevikData.avatarDuplicatesAllowed)               
            {
                // Except drops names already in use; as a set operation it also drops repeated
                // names in the list.
                iconNames = iconNames.Except(avatars).ToArray();
            }
            selectionGrid.SetActive(true);
            loadingImage.gameObject.SetActive(false);

            // The true argument also collects inactive icons, so the grid has a fixed number of
            // slots.
            icons = gridLayout.GetComponentsInChildren<UIAvatarIcon>(true);
            for (int i = 0; i < icons.Length; i++)
            {
                // Extra names beyond the slots are not shown, and extra slots get no sprite.
                if(i < iconNames.Length)
                {
                    icons[i].iconImage.sprite = SpriteCache.instance.GetIcon(iconNames[i]);
                    icons[i].iconName = iconNames[i];
                    icons[i].avatarSelection = this;
                }
                else
                {
                    icons[i].iconImage.sprite = null;
                }
            }
            StartCoroutine(SelectFirstDelayed());
        }

        /// <summary>
        /// Selects the first avatar in grid as a coroutine. UI needs time to prepare
        /// and call activate.
        /// </summary>
        /// <returns>Wait for second</returns>
        private IEnumerator SelectFirstDelayed()
        {
            // Waits a moment before selecting so the grid's layout has placed the icons before the
            // border is moved onto the first one.
            yield return new WaitForSeconds(0.01f);
            ChangeSelection(icons[0]);
        }

        /// <summary>
        /// Translates the avatar name to Finnish when Finnish is the current language.
        /// </summary>
        /// <returns>The translated text</returns>
        /// <param name="anonymousAvatar">Avatar name</param>
        public static string TranslateAvatarName(string anonymousAvatar)
        {
            // The table is rebuilt on each call; its keys are the icon names, and its values are
            // used when finnish is true.
            Dictionary<string, string> avatarNames = new Dictionary<string, string>();
            avatarNames["Duck"] = "Ankka";
            avatarNames["Falcon"] = "Haukka";
            avatarNames["Hummingbird"] = "Kolibri";
            avatarNames["Sheep"] = "Lammas";
            avatarNames["Pig"] = "Sika";
            avatarNames["Horse"] = "Hevonen";
            avatarNames["Dog"] = "Koira";
            avatarNames["Cat"] = "Kissa";
            avatarNames["Clown Fish"] = "Kala";
            avatarNames["Octopus"] = "Mustekala";
            avatarNames["Dolphin"] = "Delfiini";
            avatarNames["Whale"] = "Valas";
            avatarNames["Bear"] = "Karhu";
            avatarNames["Rabbit"] = "Jänis";
            avatarNames["Deer"] = "Peura";
            avatarNames["Giraffe"] = "Kirahvi";
            avatarNames["Leopard"] = "Leopardi";
            avatarNames["Panda"] = "Panda";
            avatarNames["Wolf"] = "Susi";
            avatarNames["Kangaroo"] = "Kenguru";
            avatarNames["Frog"] = "Sammakko";
            avatarNames["Lion"] = "Leijona";
            avatarNames["Rhinoceros"] = "Sarvikuono";
            avatarNames["Elephant"] = "Norsu";
            avatarNames["Butterfly"] = "Perhonen";

            // An empty avatar is shown as the localized text for that key, not as an animal name.
            if (anonymousAvatar == null || anonymousAvatar.Length == 0)
            {
                return LocalizationManager.instance.GetText("UI_ELDER_PLAYER");
            }
            // Only the comparison with 1 chooses the table name over the key name.
            bool finnish = LocalizationManager.instance.currentLanguageID == 1;

            if (anonymousAvatar.Contains("#"))
            {
                // An unknown name before "#" is returned as the raw string, number included.
                string avatarName = anonymousAvatar.Substring(0, anonymousAvatar.IndexOf('#'));
                if (!avatarNames.ContainsKey(avatarName))
                {
                    Debug.Log("Could not translate: " + avatarName);
                    return anonymousAvatar;
                }
                int number;
                // The number loses its leading zeros in the display: "Cat#0004" becomes "Cat 4" or
                // "Kissa 4".
                if(int.TryParse(anonymousAvatar.Substring(anonymousAvatar.IndexOf('#') + 1), out number))
                {
                    if (finnish)
                    {
                        return avatarNames[avatarName] + " " + number.ToString();
                    }
                    else
                    {
                        return avatarName + " " + number.ToString();
                    }
                }
                else
                {
                    Debug.Log("Could not parse number in: " + anonymousAvatar);
                    // Return normal name
                    return avatarNames[avatarName];
                }
            }

            // A name without "#" is shown without a number.
            if (avatarNames.ContainsKey(anonymousAvatar))
            {
                if (finnish)
                {
                    return avatarNames[anonymousAvatar];
                }
                else
                {
                    return anonymousAvatar;
                }
            }
            Debug.Log("Could not translate: " + anonymousAvatar);
            return anonymousAvatar;
        }
    }
}
