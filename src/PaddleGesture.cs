/*
 * Returns how steeply the line between the hands is tilted: the absolute y of their unit direction
 * divided by 0.5. A 30 degree tilt gives 1 and a vertical line gives 2.
 */
using UnityEngine;

public class PaddleGesture : GenericGesture {
    private float range = 0.5f;

    public string Name => "paddle";

    public float GetProgress(GenericPoseData pose) {
        Vector2 leftHand     = pose.joints[(int)Joints.LeftHand].position.ToVector();
        Vector2 rightHand    = pose.joints[(int)Joints.RightHand].position.ToVector();
        float   distanceUpto = (rightHand - leftHand).normalized.y;

        return Mathf.Abs(distanceUpto) / range;
    }
}
