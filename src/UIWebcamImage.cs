/*
 * Shows a webcam feed in the RawImage on this object. On enable it tries each listed device in
 * turn, or one attempt if none are listed, and creates a WebCamTexture for the device name. It
 * stops at the first texture that reports playing, and disabling stops that texture.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWebcamImage : MonoBehaviour
{
    public string webcamName;
    
    [Tooltip("Whether the webcam image needs to be flipped horizontally.")]
    public bool flipHorizontally;

    private WebCamTexture webcamTex = null;
    private bool bTexAspectSet = false;

    void OnEnable()
    {
        int deviceCount = Mathf.Max(1, WebCamTexture.devices.Length);
        for(int i = 0; i < deviceCount; i++)
        {
            // OpenDevice overwrites webcamName with device i's name when that device exists, so a
            // name set in the Inspector is used only when no device is listed.
            OpenDevice(i);
            if (!string.IsNullOrEmpty(webcamName))
            {
                webcamTex = new WebCamTexture(webcamName.Trim());
            }
            GetComponent<RawImage>().texture = webcamTex;
            if (webcamTex && !string.IsNullOrEmpty(webcamTex.deviceName))
            {
                webcamTex.Play();
                if(webcamTex.isPlaying)
                {
                    break;
                }
            }
        }
    }

    void OnDisable()
    {
        if (webcamTex != null && webcamTex.isPlaying)
        {
            webcamTex.Stop();
        }
    }

    void Update()
    {
    }

    private void OpenDevice(int id)
    {
        WebCamDevice[] webcams = WebCamTexture.devices;
        if(webcams != null && webcams.Length > id)
        {
            webcamName = webcams[id].name;
        }
    }
}
