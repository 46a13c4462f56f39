/*
 * Decides at startup whether to show the language picker, and records the pick. FadeIn counts
 * launches in PlayerPrefs. It closes the picker at once when the config forces a language, or when
 * a saved language exists on a later launch; otherwise it enables the selection canvas and fades
 * it in. SelectLanguage switches LocalizationManager and saves the id under the key FadeIn reads.
 * It then closes by hiding the parent object and enabling the main menu canvas.
 */
using System.Collections;
using UnityEngine;

namespace Mibelia
{
    public class UILanguageSelect : MonoBehaviour
    {
        private float fadeDuration = 0.25f;
        public CanvasGroup canvasGroup;
        public Canvas mainMenuCanvas;
        public Canvas selectionCanvas;
        readonly string gameLaunchAmount = "MibevikGameLaunches";

        void Start()
        {
            StartCoroutine(FadeIn());
        }

        // 0: English
        // 1: Finnish
        // 3: Hebrew
        // 4: Spanish
        // 5: Russian
        public void SelectLanguage(int langId)
        {
            switch (langId)
            {
                case 0: LocalizationManager.instance.ChangeLang("ENGLISH"); break;
                case 1: LocalizationManager.instance.ChangeLang("FINNISH"); break;
                case 3: LocalizationManager.instance.ChangeLang("HEBREW"); break;
                case 4: LocalizationManager.instance.ChangeLang("SPANISH"); break;
                case 5: LocalizationManager.instance.ChangeLang("RUSSIAN"); break;
                // Any other id, such as 2 or -1, loads English, yet the raw id is still saved
                // below.
                default: LocalizationManager.instance.ChangeLang("ENGLISH"); break;
            }
            PlayerPrefs.SetInt("MibevikLanguage", langId);
            PlayerPrefs.Save();
            CloseLanguageSelection();
        }

        void CloseLanguageSelection()
        {
            transform.parent.gameObject.SetActive(false);
            mainMenuCanvas.enabled = true;
        }

        IEnumerator FadeIn()
        {
            yield return null;

            // The count is read before it is bumped, so the first launch sees 0 and gets the
            // picker unless the language is forced.
            int launchAmount = PlayerPrefs.GetInt(gameLaunchAmount, 0);
            PlayerPrefs.SetInt(gameLaunchAmount, launchAmount + 1);

            if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null && JSONHandler.instance.currentConfig.GameSettings.forceLanguage)
            {
                PlayerPrefs.Save();
                CloseLanguageSelection();
                yield break;
            }

            int languageID = PlayerPrefs.GetInt("MibevikLanguage", -1);
            if (launchAmount > 0 && languageID != -1)
            {
                PlayerPrefs.Save();
                CloseLanguageSelection();
                yield break;
            }

            selectionCanvas.enabled = true;
            float timer = 0.0f;
            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                canvasGroup.alpha = timer / fadeDuration;
                yield return null;
            }
            // Snaps to exactly 1 because the last loop step can overshoot: with 0.1 s frames the
            // timer reaches 0.3 and alpha 1.2 before the loop exits.
            canvasGroup.alpha = 1.0f;
        }
    }
}
