using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    Vector3 targetPosition;
    public GameObject followedObject;
    private float distance;

    // Start is called before the first frame update
    void Start()
    {
        //Get the position between this gameObject and the followed object. The camera will retain this distance throughout all axes.
        distance = Vector3.Distance(transform.position, followedObject.transform.position);
    }

    private void FixedUpdate()
    {
        float y = 1.5f;
        // The target is 1.5 times the start distance back along world -Z, plus 2 up; a distance of
        // 4 gives 6 back.
        targetPosition = followedObject.transform.position - Vector3.forward * distance * y + Vector3.up * 2;
        //linearly interpolates the local camera position to the followed object position.
        float smooth = 0.1f;
        // Moves a fixed 10% of the gap each physics tick, so the lag depends on the fixed
        // timestep.
        transform.position = Vector3.Lerp(transform.position, targetPosition, smooth);
    }
}
