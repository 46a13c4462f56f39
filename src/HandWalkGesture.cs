/*
 * Returns 1 on a call where either hand has dropped more than 0.08 below its stored height.
 * Otherwise it returns 0 and both stored heights follow the hands.
 */
using UnityEngine;

public class HandWalkGesture : GenericGesture {
    private float lastLeftY;
    private float lastRightY;
    private float stepHeight = 0.08f;
    private float leftHeight;
    private float rightHeight;

    public string Name => "handwalk";

    public float GetProgress(GenericPoseData pose) {
        float leftY = pose.joints[(int)Joints.LeftHand].position.y;
        float rightY = pose.joints[(int)Joints.RightHand].position.y;

        // The left hand is checked first, and on a step only that hand's stored height moves.
        if(leftY < lastLeftY - stepHeight) {
            lastLeftY = leftY;
            return 1.0f;
        } else if(rightY < lastRightY - stepHeight) {
            lastRightY = rightY;
            return 1.0f;
        } else {
            // Refreshing both heights on idle calls means slow drops never count, only a fall of
            // more than 0.08 since the last refresh.
            lastLeftY = leftY;
            lastRightY = rightY;
            return 0.0f;
        }
    }
}
