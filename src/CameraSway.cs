/*
 * Swings the camera's parent pivot so the player head stays about targetAngle degrees to one side
 * of the grandparent's flat forward direction. Each LateUpdate measures the signed horizontal
 * angle to the head, adds a correction to rotationVelocity, zeroes outward pushes past the limit,
 * damps the velocity and rotates the pivot. CheckForCurvingPath sums the grandparent's yaw change
 * over windows of sixteen frames and flips rightSide on turns beyond 4 degrees, at most once per
 * sideChangeCooldown. Without a tagged head, the pivot only follows the great-grandparent's yaw.
 */
using System.Collections;
using UnityEngine;

public class CameraSway : MonoBehaviour
{

    public float diminishPerFrame = 0.92f;
    public float angleMultiplier = 0.0015f;
    public float targetAngle = 11;
    public float correctionSpeed = 0.15f;
    private float sideChangeTime = 0;
    public float sideChangeCooldown = 15;

    public bool rightSide = true;
    public GameObject playerHead;
    private Vector3 originaPlayerHeadPosition;
    private float originalCamAngle;
    private Vector3 originalPosition;
    private Quaternion originalRotation;
    private Quaternion originalPivotRotation;

    private bool animating;

    public float debugAngle;
    public Vector3 debugRelative;
    public float debugPreCorretionVelocity;
    public float debugPivotAngle;

    public float rotationVelocity;

    void Start()
    {
        originalPosition = transform.localPosition;
        originalRotation = transform.localRotation;
        originalPivotRotation = transform.parent.localRotation;
        // Seeding the previous yaw makes the first measured change zero rather than the whole
        // heading.
        previousYRot = transform.parent.parent.rotation.eulerAngles.y;

        playerHead = GameObject.FindGameObjectWithTag("PlayerHead");

        if (playerHead)
        {
            originaPlayerHeadPosition = playerHead.transform.position - transform.position;
            // Height is dropped and the vector normalized so only horizontal direction enters the
            // angle.
            originaPlayerHeadPosition.y = 0;
            originaPlayerHeadPosition = originaPlayerHeadPosition.normalized;
            Vector3 forward = transform.parent.parent.forward;
            forward.y = 0;
            originalCamAngle = Vector3.SignedAngle(forward, originaPlayerHeadPosition, Vector3.up);
        }
    }

    private Quaternion previousRotation;

    void LateUpdate()
    {
        if (animating)
        {
            return;
        }

        if (!playerHead)
        {
            float newAnge = transform.parent.parent.parent.rotation.eulerAngles.y; // world rotation
            transform.parent.rotation = originalPivotRotation * Quaternion.AngleAxis(newAnge, Vector3.up);
            return;
        }

        CheckForCurvingPath();

        Vector3 currentPlayerHeadPosition = playerHead.transform.position - transform.position;
        currentPlayerHeadPosition.y = 0;
        currentPlayerHeadPosition = currentPlayerHeadPosition.normalized;
        debugRelative = currentPlayerHeadPosition;

        Vector3 forward = transform.parent.parent.forward;
        forward.y = 0;
        float angle = Vector3.SignedAngle(forward, currentPlayerHeadPosition, Vector3.up);
        debugAngle = angle;

        float localangle = transform.parent.localRotation.eulerAngles.y;
        // Euler yaw runs from 0 to 360 and is mapped to −180..180 here, so 350 becomes −10.
        if (localangle > 180) localangle -= 360;
        debugPivotAngle = localangle;

        if (!rightSide)
        {
            // Head on the left side: the aim is +targetAngle. Outside a one-degree band the strong
            // correctionSpeed gain applies; angle 15 with target 11 subtracts 4 × 0.15 = 0.6 from
            // the velocity.
            if (angle > targetAngle + 1)
            {
                rotationVelocity -= (angle - targetAngle) * correctionSpeed;
            }
            else if (angle < targetAngle - 1)
            {
                rotationVelocity -= (angle - targetAngle) * correctionSpeed;
            }
            else
            {
                rotationVelocity -= (angle - targetAngle) * angleMultiplier;
            }
        }
        else
        {
            // Mirror case, aiming at −targetAngle with the same band and gains.
            if (angle < -targetAngle - 1)
            {
                rotationVelocity -= (angle + targetAngle) * correctionSpeed;
            }
            else if (angle > -targetAngle + 1)
            {
                rotationVelocity -= (angle + targetAngle) * correctionSpeed;
            }
            else
            {
                rotationVelocity -= (angle + targetAngle) * angleMultiplier;
            }
        }

        debugPreCorretionVelocity = rotationVelocity;

        // Past ±(targetAngle + 3), 14 degrees by default, pushes further outward are dropped while
        // pushes back inward still pass.
        if (localangle > targetAngle + 3 && rotationVelocity > 0)
        {
            rotationVelocity = 0;
        }
        else if (localangle < -targetAngle - 3 && rotationVelocity < 0)
        {
            rotationVelocity = 0;
        }


        // Damping is applied per frame; at 0.92, a velocity of 1 falls to about 0.43 after ten
        // frames.
        rotationVelocity *= diminishPerFrame;

        transform.parent.Rotate(new Vector3(0f, rotationVelocity, 0f), Space.Self);
    }

    private float previousYRot;

    public float yRotChange;
    private int rotCounter;

    void CheckForCurvingPath()
    {
        // The window resets after sixteen accumulated frames, so yRotChange holds the yaw change
        // over at most that span.
        if (rotCounter > 15)
        {
            rotCounter = 0;
            yRotChange = 0;
        }
        // DeltaAngle handles wraparound: a step from 359 to 1 counts as +2, not −358.
        yRotChange += Mathf.DeltaAngle(previousYRot, transform.parent.parent.rotation.eulerAngles.y);
        previousYRot = transform.parent.parent.rotation.eulerAngles.y;

        if (Time.time > sideChangeTime + sideChangeCooldown)
        {
            // Over 4 degrees of positive yaw in the window puts the camera on the left side, and
            // under −4 puts it on the right.
            if (yRotChange > 4)
            {
                rightSide = false;
                sideChangeTime = Time.time;
            }
            else if (yRotChange < -4)
            {
                rightSide = true;
                sideChangeTime = Time.time;
            }
        }
        rotCounter++;
    }

    public void MoveToOriginFromPosition(Vector3 startPosition, Quaternion startRotation)
    {
        StartCoroutine(MoveToOrigin(startPosition, startRotation));
    }

    IEnumerator MoveToOrigin(Vector3 startPosition, Quaternion startRotation)
    {
        transform.position = startPosition;
        transform.rotation = startRotation;

        float changeDuration = 0.6f;

        float timer = 0;
        while (timer < 1)
        {
            // Lerp clamps t, so from 0.6 seconds on, each frame lands on the origin; the loop
            // itself runs about one second before the exact values are set.
            transform.localPosition = Vector3.Lerp(transform.localPosition, originalPosition, timer / changeDuration);
            transform.localRotation = Quaternion.Lerp(transform.localRotation, originalRotation, timer / changeDuration);
            timer += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = originalPosition;
        transform.localRotation = originalRotation;
    }
}
