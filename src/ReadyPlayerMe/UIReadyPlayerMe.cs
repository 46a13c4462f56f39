/*
 * Loads avatar renders from URLs into a character selection grid and remembers up to three URLs in
 * PlayerPrefs under numbered keys. LoadRenderFromInput stores the typed URL in the first free slot
 * and passes it to LoadRender. LoadRender clones a hidden template icon into the grid, selects it,
 * and starts an asynchronous render load. On success the load sets the icon texture and hides this
 * panel; on failure it shows the error text. LoadSavedAvatars replays every stored slot.
 */
using UnityEngine;
using Mibelia;
using ReadyPlayerMe.Core;
using ReadyPlayerMe.AvatarLoader;
using UnityEngine.Events;
using TMPro;

namespace ReadyPlayerMe
{
    public class UIReadyPlayerMe : MonoBehaviour
    {   
        private string avatarCreatorAddress = "https://your-subdomain.readyplayer.me/";
        public TMP_InputField input;
        public bool canspawn;
        public Mibelia.UICharacterSelection characterSelection;
        public GameObject loadingScreen;
        public TextMeshProUGUI errorText;

        void OnEnable(){
            loadingScreen.gameObject.SetActive(false);
            errorText.gameObject.SetActive(false);
        }
        
        public void LoadSavedAvatars()
        {
            // Slots 0 to 2 are checked independently, so a missing slot 1 does not stop slot 2
            // from loading.
            for(int i = 0; i < 3; i++){
                if(PlayerPrefs.HasKey("ReadyPlayerMe_" + i.ToString())){
                    LoadRender(PlayerPrefs.GetString("ReadyPlayerMe_" + i.ToString()));
                }
            }
        }

        public void LoadRenderFromInput(){
            // When all three slots are taken, the URL is not stored but is still loaded for this
            // session.
            for(int i = 0; i < 3; i++){
                if(!PlayerPrefs.HasKey("ReadyPlayerMe_" + i.ToString())){
                    PlayerPrefs.SetString("ReadyPlayerMe_" + i.ToString(), input.text);
                    break;
                }
            }
            PlayerPrefs.Save();
            LoadRender(input.text);
            input.text = "";
            errorText.gameObject.SetActive(false);
        }

        public void LoadRender(string avatarUrl)
        {
            //Loading screen
            loadingScreen.SetActive(true);

            //Create Template and place it in front of the add button
            GameObject template = characterSelection.gridLayout.transform.Find("ReadyPlayerMeTemplate").gameObject;
            GameObject dressago = Instantiate(template, template.transform.parent);
            // Moving the add button to the end keeps it after the newly cloned icon.
            characterSelection.addButton.transform.SetAsLastSibling();
            dressago.SetActive(true);
            
            UICharacterIcon icon = dressago.GetComponent<UICharacterIcon>();
            // The id is the clone's position among the grid's children, a count that includes the
            // template and the add button.
            icon.characterId = dressago.transform.GetSiblingIndex();
            icon.characterUrl = avatarUrl;
            characterSelection.ChangeSelection(icon);

            //Hide the add button
            if(characterSelection.gridLayout.transform.childCount > 10){
                characterSelection.addButton.SetActive(false);
            }
            
            //Load avatar image
            var avatarLoader = new AvatarRenderLoader();
            avatarLoader.OnCompleted += (render) =>
            {
                icon.characterRawImage.texture = render;

                //Reset selection to make sure it gets highlighted
                characterSelection.ChangeSelection(icon);

                //Check if character is selected, then change render
                if(MibevikData.characterId == icon.characterId){
                    //Change icon in mainmenu
                    characterSelection.transform.parent.GetComponent<Mibelia.UIStartMenu>().mainMenu.GetComponent<Mibelia.UIMainMenu>().characterRawImage.texture = render;
                }

                loadingScreen.SetActive(false);
                // A successful load closes this panel as well as the loading screen.
                gameObject.SetActive(false);
            };

            avatarLoader.OnFailed += (failureType, failureString) =>
            {
                loadingScreen.SetActive(false);
                errorText.gameObject.SetActive(true);
                characterSelection.DeleteAvatar();
            };

            // Both handlers are attached before the load is started.
            avatarLoader.LoadRender(avatarUrl, AvatarRenderScene.FullbodyPortraitAnimated, null, null);
        }

        public void OpenAvatarCreator(){
            Application.OpenURL(avatarCreatorAddress);
        }

    }
}
