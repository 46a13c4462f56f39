/*
 * Runs the disc golf main menu. It restores a saved language, creates the DiscGolfData singleton,
 * and on Play shows a loading view, starts PoseNet if present, and loads scene index 1. The bar
 * fills to about half over one second and then follows load progress. The loading text cycles its
 * dots while the view is active.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mibelia
{
    public class DiscGolfMenu : MonoBehaviour
    {
        public GameObject helpView;

        public GameObject loadingView;
        public TextMeshProUGUI loadingText;
        public Image loadingFill;
        private string[] loadingTexts = new string[4] { "Loading", "Loading.", "Loading..", "Loading..." };

        #region MonoBehaviour Methods
        private void Start()
        {
            // -1 means no language has been saved, so the current one is kept.
            int langId = PlayerPrefs.GetInt("DiscGolfLanguage", -1);
            if (langId != -1)
            {
                SelectLanguage(langId);
            }

            //initialize data instance
            DiscGolfData data = DiscGolfData.Instance;
            if (DiscGolfData.isCreated)
            {
                Debug.Log("Created Disc Golf Data instance");
            }
        }

        private void Update()
        {
            if (loadingView.activeSelf)
            {
                // Changes every half second; at Time.time 1.7, (int)3.4 % 4 = 3 selects
                // "Loading...".
                loadingText.text = loadingTexts[(int)(Time.time * 2) % 4];
            }
        }

        #endregion

        public void SelectLanguage(int langId)
        {
            // Ids 0, 1, 3, 4 and 5 map to a language. Any other id, 2 included, falls back to
            // English, but the raw id is still saved.
            switch (langId)
            {
                case (0):
                    LocalizationManager.instance.ChangeLang("ENGLISH");
                    break;
                case (1):
                    LocalizationManager.instance.ChangeLang("FINNISH");
                    break;
                case (3):
                    LocalizationManager.instance.ChangeLang("HEBREW");
                    break;
                case (4):
                    LocalizationManager.instance.ChangeLang("SPANISH");
                    break;
                case (5):
                    LocalizationManager.instance.ChangeLang("RUSSIAN");
                    break;
                default:
                    LocalizationManager.instance.ChangeLang("ENGLISH");
                    break;
            }
            PlayerPrefs.SetInt("DiscGolfLanguage", langId);
            PlayerPrefs.Save();
        }

        public void OnPlay()
        {
            loadingFill.fillAmount = 0.0f;
            loadingView.SetActive(true);

            PoseNetPoseDecoder poseNet = FindObjectOfType<PoseNetPoseDecoder>();
            if (poseNet)
            {
                // Only runs if a PoseNetPoseDecoder exists in the scene.
                poseNet.LaunchPoseNet(-1);
            }
            StartCoroutine(LoadGameSceneDelayed());
        }

        IEnumerator LoadGameSceneDelayed()
        {
            float waitTime = 1.0f;
            float timer = 0.0f;
            while (timer < waitTime)
            {
                // Over one second the fill rises to about 0.5.
                loadingFill.fillAmount = timer * 0.5f;
                timer += Time.deltaTime;
                yield return null;
            }
            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(1);
            while (!asyncLoad.isDone)
            {
                // Only raises the fill, so the bar holds near 0.5 until load progress passes it.
                if (asyncLoad.progress > loadingFill.fillAmount)
                {
                    loadingFill.fillAmount = asyncLoad.progress;
                }
                yield return null;
            }
        }

        public void OnHelp()
        {
        }
    }
}
