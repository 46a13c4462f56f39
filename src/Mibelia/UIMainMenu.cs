/*
 * Fills the main menu's player panel each time it is enabled, and shows a camera warning when no
 * webcam devices are found. RefreshData has two modes, chosen by the config's showAnonymousAvatars
 * flag. With the flag on, the avatar select button is enabled and the name and icon come from
 * MibevikData.anonymousAvatar. With it off, the button is disabled and the player's own name and
 * image are shown.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Mibelia
{
    // This class is used to manage how the main menu is shown
    public class UIMainMenu : MonoBehaviour
    {
        public RawImage playerImage;
        public TextMeshProUGUI playerName;
        public TextMeshProUGUI location;
        public UnityEngine.UI.Image characterImage;
        public RawImage characterRawImage;
        public GameObject cameraError;
        public TextMeshProUGUI errorTitle;
        public TextMeshProUGUI errorText;

        void OnEnable()
        {
            RefreshData();

            if (WebCamTexture.devices.Length == 0)
            {
                cameraError.SetActive(true);
            }
            else
            {
                cameraError.SetActive(false);
            }
        }

        public void RefreshData() {
            // Show the correct avatar selected
            if (JSONHandler.instance != null &&
                JSONHandler.instance.currentConfig != null &&
                JSONHandler.instance.currentConfig.AdditionalSettings.showAnonymousAvatars)
            {
                var selectButton = playerImage?.transform?.parent?.GetComponent<Button>();
                if (selectButton)
                {
                    selectButton.enabled = true;
                }

                location.text = MibevikData.locationName;
                // An empty avatar string shows the localized UI_ELDER_PLAYER text, and the image
                // is hidden below.
                playerName.text = MibevikData.anonymousAvatar.Length > 0 ? UIAvatarSelection.TranslateAvatarName(MibevikData.anonymousAvatar) : LocalizationManager.instance.GetText("UI_ELDER_PLAYER");
                if (MibevikData.anonymousAvatar.Length > 0)
                {
                    playerImage.enabled = true;
                    string imageName = "";
                    // Anything from a '#' onward is dropped for the icon lookup, so an avatar
                    // value of owl#2 loads the icon named owl.
                    if (MibevikData.anonymousAvatar.Contains("#"))
                    {
                        imageName = MibevikData.anonymousAvatar.Substring(0, MibevikData.anonymousAvatar.IndexOf('#'));
                    }
                    else
                    {
                        imageName = MibevikData.anonymousAvatar;
                    }
                    playerImage.texture = (Texture)SpriteCache.instance.GetIcon(imageName).texture;
                }
                else
                {
                    playerImage.enabled = false;
                }
                // Returning here skips the named-player section below.
                return;
            }
            else
            {
                var selectButton = playerImage?.transform?.parent?.GetComponent<Button>();
                if (selectButton)
                {
                    selectButton.enabled = false;
                }
            }

            // Reached when the config is missing or the anonymous flag is off.
            location.text = MibevikData.locationName;
            if (MibevikData.playerName != null && MibevikData.playerName.Length > 0)
            {
                playerName.text = MibevikData.playerName;
            }
            else
            {
                playerName.text = "Guest";
            }

            // With no player image, the RawImage is left as it was, keeping any earlier texture
            // and enabled state.
            if (MibevikData.playerImage != null)
            {
                playerImage.enabled = true;
                playerImage.texture = (Texture)MibevikData.playerImage;
            }
        }
    }
}
