using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints its Image green while a user is detected and red otherwise, at half alpha.
/// </summary>
public class UIWebcamBorder : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        GenericPoseManager manager = GenericPoseManager.instance;
        if (!manager)
        {
            return;
        }
        Color c = Color.red;
        if (manager.UserDetected)
        {
            c = Color.green;
        }
        else
        {
            c = Color.red;
        }
        c.a = 0.5f;
        // The Image is looked up again every frame rather than cached.
        GetComponent<Image>().color = c;
    }
}
