/*
 * Switches the score canvas, the position and scale of its score list, a static or scrolling
 * background, and a close button. ShowAnimatedBackground and ShowBackground each turn the other
 * background off. While the animated background is enabled, Update slides it left at a steady
 * rate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIScoreCanvas : MonoBehaviour
    {
        public Canvas scoreCanvas;
        public Transform scoreListTransform;
        public UIScoreListGeneric scoreList;
        public GameObject closeButton;
        public Image backgroundImage;
        public Image backgroundImageAnimated;
      
        private void Update()
        {
            if (backgroundImageAnimated.enabled)
            {
                // Frame-rate independent: after 5 s, x is -500; the offset keeps growing until
                // ShowAnimatedBackground resets it to zero.
                backgroundImageAnimated.transform.localPosition += Vector3.left * 100.0f * Time.deltaTime;
            }

        }

        public void EnableCanvas()
        {
            scoreCanvas.enabled = true;
        }

        public void DisableCanvas()
        {
            // Disabling the canvas also disables the animated background, which stops its
            // scrolling.
            scoreCanvas.enabled = false;
            backgroundImageAnimated.enabled = false;
        }

        public void AlignScoreListToCenter()
        {
            scoreListTransform.localPosition = Vector3.zero;
            scoreListTransform.localScale = Vector3.one;
        }

        public void AlignScoreListToLeft()
        {
            // The left layout moves the list 700 units left and scales it by 1.2 on x and y.
            scoreListTransform.localPosition = new Vector3(-700, 0, 0);
            scoreListTransform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
        }

        public void ShowBackground()
        {
            backgroundImage.enabled = true;
            backgroundImageAnimated.enabled = false;
        }

        public void HideBackground()
        {
            backgroundImage.enabled = false;
        }

        public void ShowAnimatedBackground()
        {
            backgroundImage.enabled = false;
            backgroundImageAnimated.transform.localPosition = Vector3.zero;
            backgroundImageAnimated.enabled = true;
        }

        public void HideAnimatedBackground()
        {
            backgroundImageAnimated.enabled = false;
        }

        public void ShowCloseButton()
        {
            closeButton.SetActive(true);
        }

        public void HideCloseButton()
        {
            closeButton.SetActive(false);
        }
    }
}
