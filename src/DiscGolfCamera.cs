using UnityEngine;

public class DiscGolfCamera : MonoBehaviour
{
    Vector3 targetPosition;
    public GameObject followedObject;
    private float distance;
    public bool canrotate;

    // Start is called before the first frame update
    void Start()
    {
        //Get the position between this gameObject and the followed object. The camera will retain this distance throughout all axes.
        distance = Vector3.Distance(transform.position, followedObject.transform.position);
        // Rotation-follow starts on; other code may switch it off.
        canrotate = true;
    }

    private void FixedUpdate()
    {
        //Set target position to match the collider rotation
        float y = 1.5f;
        // The offset uses the object's own forward, so the camera swings behind it as it turns:
        // 1.5 times the start distance back, and 2 up.
        targetPosition = followedObject.transform.position - followedObject.transform.forward * distance * y + Vector3.up * 2;
        //linearly interpolates the local camera position to the followed object position.
        float smooth = 0.1f;
        transform.position = Vector3.Lerp(transform.position, targetPosition, smooth);

        Quaternion targetRotation = followedObject.transform.rotation;

        // With canrotate set, the rotation eases toward the object's. Otherwise it snaps each tick
        // to look straight at the object.
        if (canrotate) {
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, smooth);
        } else {
            transform.LookAt(followedObject.transform);
        }
    }
}
