/*
 * Widens a bar image and its child text horizontally according to the text's character count. Up
 * to 16 characters use the minimum widths, more than 28 use the maximum, and anything between is
 * interpolated linearly across 12 steps. Resizing happens on enable or when ForceResize is called,
 * not when the text changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UITextBarSizer : MonoBehaviour
    {
        readonly float minSizeBar = 600;
        readonly float maxSizeBar = 1000;
        readonly float minSizeText = 2860;
        readonly float maxSizeText = 4860;

        Text text = null;
        Image image = null;

        void Start()
        {

        }

        void Update()
        {

        }

        /// <summary>
        /// Looks up and caches the Image and child Text on first use; the bar image is optional,
        /// but without a text nothing is resized.
        /// </summary>
        public void ForceResize()
        {
            if (!image)
            {
                image = GetComponent<Image>();
            }
            if (!text)
            {
                text = GetComponentInChildren<Text>();
            }
            if (text)
            {
                AdjustBarSize();
            }
            else
            {
                Debug.Log("UITextBarSizer: No child text component found");
            }
        }

        void OnEnable()
        {
            ForceResize();
        }

        void AdjustBarSize()
        {
            int nCount = text.text.Length;
            if (nCount < 17)
            {
                if (image)
                {
                    image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, minSizeBar);
                }
                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, minSizeText);
            }
            else if (nCount > 28)
            {
                if (image)
                {
                    image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxSizeBar);
                }
                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxSizeText);
            }
            else
            {
                // Example: 22 characters give 6 over, so the bar is 400 / 12 * 6 + 600 = 800 and
                // the text is 2000 / 12 * 6 + 2860 = 3860; at 28 characters the result equals the
                // maximum.
                int nCharacterOver = nCount - 16;
                if (image)
                {
                    image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)(maxSizeBar - minSizeBar) / 12 * nCharacterOver + minSizeBar);
                }
                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)(maxSizeText - minSizeText) / 12 * nCharacterOver + minSizeText);
            }
        }
    }
}
