/*
 * While both hands are above 0.6 in y, returns their vertical gap divided by 0.1; otherwise it
 * returns 0. For example, 0.75 and 0.8 give 0.5, and results above 1 are not clamped.
 */
using UnityEngine;

public class HandPedalGesture : GenericGesture {
    private float range = 0.1f;

    public string Name => "handpedal";

    public float GetProgress(GenericPoseData pose) {
        float leftY = pose.joints[(int)Joints.LeftHand].position.y;
        float rightY = pose.joints[(int)Joints.RightHand].position.y;

        if(leftY > 0.6f && rightY > 0.6f) {
            float y = Mathf.Abs(leftY - rightY);
            return y / range;
        } else {
            return 0.0f;
        }
    }
}
