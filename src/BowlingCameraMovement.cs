/*
 * Eases the camera along z after the bowling ball each frame, keeping its x and y unchanged.
 */
using UnityEngine;

public class BowlingCameraMovement : MonoBehaviour
{
    public GameObject bowlingBall;

    public float smoothness = 0.5f;

    public Vector2 range;

    void Update()
    {
        Vector3 currentPosition = transform.position;
        // Target z sits 3 units behind the ball, clamped between range.x and range.y.
        Vector3 desiredPosition = new Vector3(currentPosition.x, currentPosition.y, Mathf.Clamp(bowlingBall.transform.position.z - 3, range.x, range.y));
        Vector3 lerpedPosition = Vector3.Lerp(currentPosition, desiredPosition, smoothness * Time.deltaTime);
        transform.position = lerpedPosition;
    }
}
