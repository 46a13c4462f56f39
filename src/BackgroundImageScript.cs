using UnityEngine;
using UnityEngine.UI;

public class BackgroundImageScript : MonoBehaviour
{
    public static int width;
    public static int height;

    public Sprite horizontalImage;
    public Sprite verticalImage;

    private Image imageComponent;

    // Start is called before the first frame update
    private void Start()
    {
        imageComponent = GetComponent<Image>();
    }

    // Update is called once per frame
    private void Update()
    {
        // Checked every frame so the sprite follows rotation. A square screen matches neither test
        // and keeps its previous sprite.
        if (Screen.width > Screen.height)
        {
            imageComponent.sprite = horizontalImage;
        }
        if (Screen.height > Screen.width)
        {
            imageComponent.sprite = verticalImage;
        }
    }
}
