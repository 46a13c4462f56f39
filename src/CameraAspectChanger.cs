/*
 * Sets the camera's field of view each time the component is enabled. A width/height ratio above 1
 * (1920/1080 ≈ 1.78) picks the landscape value; square and portrait screens pick portrait. Without
 * a Camera it does nothing.
 */
using UnityEngine;

public class CameraAspectChanger : MonoBehaviour
{
    [Header("Sets the FOV of a camera on the same GameObject when enabled")]
    public float fieldOfViewLandscape;
    public float fieldOfViewPortrait;

    void OnEnable()
    {
        Camera thisCamera = GetComponent<Camera>();


        if (!thisCamera)
        {
            return;
        }

        if ((float)Screen.width / (float)Screen.height > 1)
        {
            thisCamera.fieldOfView = fieldOfViewLandscape;
        }
        else
        {
            thisCamera.fieldOfView = fieldOfViewPortrait;
        }


    }
}
