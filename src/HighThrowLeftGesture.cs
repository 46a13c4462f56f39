/*
 * Scores fast downward motion of the left hand as a decaying value capped at 1.01. It is reported
 * only while the hand is no more than 0.5 below SpineShoulder in y.
 */
using UnityEngine;

public class HighThrowLeftGesture : GenericGesture {
    public string Name { get { return "highthrowleft"; } }

    float movementReduction   = 10;
    float movementMultiplier  = 8;

    Vector3 previousHandPos;
    float movement = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 handPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        // Decays 10 per second, then adds the y drop since the last call times 8; for example, a
        // 0.1 drop adds 0.8.
        movement += Mathf.Max(previousHandPos.y - handPos.y, 0) * movementMultiplier;
        movement = Mathf.Min(movement, 1.01f); // Between 0f and 1.01f
        previousHandPos = handPos;
        Vector2 head = pose.joints[(int)Joints.SpineShoulder].position.ToVector2();
        // The score keeps updating while the hand is low, so any part not yet decayed is returned
        // once the hand is back up.
        if (handPos.y < head.y - 0.5f) {
            return 0;
        }
        return movement;
    }
}
