/*
 * Scores the left hand lifting, but only while it stays at least 0.2 above the SpineBase joint in
 * y. Below that line the score resets to 0.
 */
using UnityEngine;

public class FishingHandLiftLeftGesture : GenericGesture {
    public string Name { get { return "fishinghandliftleft"; } }

    float movementReduction   = 8;
    float movementMultiplier  = 14;

    Vector3 previousHandPosL;
    float movementL = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 leftHandPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 head = pose.joints[(int)Joints.SpineBase].position.ToVector2();

        // if your left hand is below your head, reset fishing
        if (leftHandPos.y < head.y + 0.2f) {
            movementL = 0;
            // Updating the stored position during the reset means the first frame above the line
            // counts only that frame's rise, not a climb from an older position.
            previousHandPosL = leftHandPos;
            return movementL;
        } else {
            // Decays 8 per second, floored at 0, then adds the upward y change times 14. The score
            // is not capped.
            movementL = Mathf.Max(movementL - movementReduction * Time.deltaTime, 0);
            movementL += Mathf.Max(leftHandPos.y - previousHandPosL.y, 0) * movementMultiplier;
            
            previousHandPosL = leftHandPos;

            return movementL;
        }
    }
}
