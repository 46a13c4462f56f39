using UnityEngine;

public class CameraPositionChanger : MonoBehaviour
{
    [Header("Landscape")]
    public Vector3 landscapeWorldChange;
    [Header("Landscape")]
    public Vector3 portraitWorldChange;

    private Vector3 originalWorldPosition;

    void Start()
    {
        originalWorldPosition = transform.position;

        // The offset is applied once, chosen by screen shape, and square screens take the portrait
        // offset. originalWorldPosition keeps the position from before the offset.
        if ((float)Screen.width / (float)Screen.height > 1)
        {
            transform.position = transform.position + landscapeWorldChange;
        }
        else
        {
            transform.position = transform.position + portraitWorldChange;
        }
    }


}
