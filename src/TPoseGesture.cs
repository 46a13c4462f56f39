/*
 * Rotates hands and elbows in 2D so the spine is vertical. Returns 1 if all four end up more than
 * 0.4 above the spine base, else 0.
 */
using UnityEngine;

public class TPoseGesture : GenericGesture
{
    public string Name { get { return "tpose"; } }

    public float GetProgress(GenericPoseData pose)
    {
        Vector2 leftHand = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 rightHand = pose.joints[(int)Joints.RightHand].position.ToVector2();
        Vector2 leftElbow = pose.joints[(int)Joints.LeftElbow].position.ToVector2();
        Vector2 rightElbow = pose.joints[(int)Joints.RightElbow].position.ToVector2();
        Vector2 baseSpine = pose.joints[(int)Joints.SpineBase].position.ToVector2();
        Vector2 spineTop = pose.joints[(int)Joints.SpineShoulder].position.ToVector2();

        // The angle is the negative of the signed angle from straight up to the spine vector,
        // around z, so a spine leaning 10 degrees is turned back by 10 degrees.
        Quaternion spineUpRotation = Quaternion.AngleAxis(-Vector2.SignedAngle(Vector2.up, (spineTop - baseSpine)), Vector3.forward);

        // Rotation is about the spine base, so baseSpine stays in place when
        // compared below.
        leftHand = (Vector2)(spineUpRotation * (leftHand - baseSpine)) + baseSpine;
        rightHand = (Vector2)(spineUpRotation * (rightHand - baseSpine)) + baseSpine;
        leftElbow = (Vector2)(spineUpRotation * (leftElbow - baseSpine)) + baseSpine;
        rightElbow = (Vector2)(spineUpRotation * (rightElbow - baseSpine)) + baseSpine;

        // The threshold is a fixed offset from the spine base and does not scale with body size.
        float elbowMax = baseSpine.y + 0.4f;

        if (leftHand.y > elbowMax && rightHand.y > elbowMax && leftElbow.y > elbowMax && rightElbow.y > elbowMax)
        {
            return 1.0f;
        }

        return 0f;
    }
}
