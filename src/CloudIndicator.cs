/*
 * Shows disabledSprite on this object's Image when the stored cloud master setting equals
 * "localhost", otherwise enabledSprite, and checks again on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloudIndicator : MonoBehaviour
{
    public Sprite enabledSprite, disabledSprite;

    private void OnEnable()
    {
        if(PlayerPrefs.GetString("MibevikCloudMasterUrl", "https://cloud-master.example") == "localhost")
        {
            GetComponent<Image>().sprite = disabledSprite;
        }
        else
        {
            GetComponent<Image>().sprite = enabledSprite;
        }
    }
}
