/*
 * On every fixed update, logs the screen resolution and picks a sprite by aspect ratio, but only
 * when the image and both sprites are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAspectSpriteChange : MonoBehaviour
{
    public Sprite verticalSprite;
    public Sprite horizontelSprite;
    public Image image;

    private void FixedUpdate()
    {
        // A 1920x1080 screen gives 1.78, which is above 1 and selects verticalSprite.
        float currentAspect = (float)Screen.width / (float)Screen.height;

        Debug.Log("resolution: " + Screen.width + "x" + Screen.height + ", aspect: " + currentAspect);

        if (image && verticalSprite && horizontelSprite)
        {
            if (currentAspect > 1f)
            {
                image.sprite = verticalSprite;
            }
            else
            {
                image.sprite = horizontelSprite;
            }
                
        }
    }
}
