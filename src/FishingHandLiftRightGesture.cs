/*
 * Scores the right hand lifting, but only while it stays at least 0.2 above the SpineBase joint in
 * y. Below that line the score resets to 0.
 */
using UnityEngine;

public class FishingHandLiftRightGesture : GenericGesture {
    public string Name { get { return "fishinghandliftright"; } }

    float movementReduction   = 8;
    float movementMultiplier  = 14;

    Vector3 previousHandPosR;
    float movementR = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 rightHandPos = pose.joints[(int)Joints.RightHand].position.ToVector2();
        Vector2 head = pose.joints[(int)Joints.SpineBase].position.ToVector2();

        // if your fishingRod hand is below your head, reset fishing
        if (rightHandPos.y < head.y + 0.2f) {
            movementR = 0;
            // Updating the stored position during the reset means the first frame above the line
            // counts only that frame's rise, not a climb from an older position.
            previousHandPosR = rightHandPos;
            return movementR;
        } else {
            // Decays 8 per second, floored at 0, then adds the upward y change times 14. The score
            // is not capped.
            movementR = Mathf.Max(movementR - movementReduction * Time.deltaTime, 0);
            movementR += Mathf.Max(rightHandPos.y - previousHandPosR.y, 0) * movementMultiplier;

            previousHandPosR = rightHandPos;

            return movementR;
        }
    }
}
