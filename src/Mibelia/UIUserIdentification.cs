/*
 * Panel that shows a QR code for the latest score, with a countdown from 90 seconds. Enabling it
 * resets the countdown, shows the sign-in text, turns the particles on and immediately calls
 * OnSignIn. OnSignIn renders the QR code through Network when a callback URL exists and otherwise
 * closes the panel. Update only drives the countdown display and never closes the panel itself.
 * OnGuest and OnClose deactivate the object, which lets OnDisable turn the particles off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mibelia
{
    public class UIUserIdentification : MonoBehaviour
    {
        readonly float timeout = 90;
        public RawImage qrCodeImage;
        public GameObject qrDisplay;
        public TextMeshProUGUI bottomText;
        UIAnimatorEffect bottomTextEffect;

        public Image timeoutImage;
        public TextMeshProUGUI timeoutText;

        public GameObject[] uiparticles;

        float timer = 0;

        // Update is called once per frame
        void Update()
        {
            timer += Time.deltaTime;
            if (timer < timeout)
            {
                // Example: after 30.4 s the label shows "59" (59.6 truncated) and the image is
                // about 0.338 full.
                timeoutText.text = ((int)(timeout - timer)).ToString();
                timeoutImage.fillAmount = timer / timeout;
            }
            else
            {
                // Past the timeout the display is pinned at "0" and full.
                timeoutText.text = "0";
                timeoutImage.fillAmount = 1;
            }
        }

        private void OnEnable()
        {
            qrDisplay.SetActive(false);
            qrCodeImage.texture = null;
            // The effect is looked up once and then reused on later enables.
            if (!bottomTextEffect)
            {
                bottomTextEffect = bottomText.GetComponent<UIAnimatorEffect>();
            }
            bottomText.text = LocalizationManager.instance.GetText("SIGNIN");
            if (bottomTextEffect)
            {
                bottomTextEffect.Animate();
            }
            timer = 0;
            timeoutImage.fillAmount = 0;
            foreach (var p in uiparticles)
            {
                p.SetActive(true);
            }
            OnSignIn(); // usidui gets enabled every time user score is needed
        }

        private void OnDisable()
        {
            foreach (var p in uiparticles)
            {
                p.SetActive(false);
            }
        }

        public void OnSignIn()
        {
            if (Network.instance.latestCallbackUrl.Length > 0)
            {
                // The field is passed by ref, so the call may replace the RawImage reference as
                // well as set its texture.
                Network.instance.GenerateQRForLatestScore(ref qrCodeImage);
                qrDisplay.SetActive(true);
                bottomText.text = LocalizationManager.instance.GetText("QR_READ");
                if (bottomTextEffect)
                {
                    bottomTextEffect.Animate();
                }
            }
            else
            {
                Debug.LogError("User ID error, no callback to generate QR code");
                // Without a callback URL there is nothing to encode, so the panel deactivates
                // itself during OnEnable.
                OnClose();
            }
        }

        public void OnGuest()
        {
            OnClose();
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }
    }
}
