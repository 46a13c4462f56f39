/*
 * Chooses the landscape or portrait sprite for an Image from the screen's width-to-height ratio
 * each time the object is enabled, and can stretch the image to fill the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImageAspectChanger : MonoBehaviour
{
    public Sprite landscapeImage;
    public Sprite portraitImage;
    public bool scaleToFill;

    private Image image;
    private RectTransform rect;

    private void OnEnable()
    {
        CheckAspect();
    }
    private void OnDisable()
    {
    }

    public void CheckAspect()
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }
        if (!image)
        {
            return;
        }
        rect = GetComponent<RectTransform>();
        if (scaleToFill)
        {
            image.preserveAspect = true;
        }
        // A ratio above 1 counts as landscape, so a square screen uses the portrait sprite.
        // Example: 1920x1080 gives 1.78, which is landscape.
        float currentAspect = (float)Screen.width / Screen.height;
        if (currentAspect > 1)
        {
            image.sprite = landscapeImage;
            if (scaleToFill)
            {
                // With preserveAspect on, the rect spans the full parent height and a centred
                // 5000-unit width, so the sprite fills the height and may overflow sideways.
                rect.anchorMin = new Vector2(0.5f, 0);
                rect.anchorMax = new Vector2(0.5f, 1);
                rect.sizeDelta = new Vector2(5000, 0);
                rect.offsetMin = new Vector2(-2500, 0);
                rect.offsetMax = new Vector2(2500, 0);
            }
        }
        else
        {
            image.sprite = portraitImage;
            if (scaleToFill)
            {
                rect.anchorMin = new Vector2(0, 0.5f);
                rect.anchorMax = new Vector2(1f, 0.5f);
                rect.sizeDelta = new Vector2(0, 5000);
                rect.offsetMin = new Vector2(0, -2500);
                rect.offsetMax = new Vector2(0, 2500);
            }
        }
    }
}
