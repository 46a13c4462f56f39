/*
 * Tracks upward motion of each hand as a decaying score. It reports the larger score only while
 * both hands have recent upward movement.
 */
using UnityEngine;

public class FishingHandLiftGesture : GenericGesture {
    public string Name { get { return "fishinghandliftboth"; } }

    float movementReduction   = 8;
    float movementMultiplier  = 14;

    Vector3 previousHandPosL;
    Vector3 previousHandPosR;
    float movementR = 0;
    float movementL = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 leftHandPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 rightHandPos = pose.joints[(int)Joints.RightHand].position.ToVector2();

        // Each call first drains the score by 8 per second, floored at 0, then adds the upward y
        // change times 14; for example, a 0.05 rise adds 0.7.
        movementL = Mathf.Max(movementL - movementReduction * Time.deltaTime, 0);
        movementL += Mathf.Max(leftHandPos.y - previousHandPosL.y, 0) * movementMultiplier;
        
        movementR = Mathf.Max(movementR - movementReduction * Time.deltaTime, 0);
        movementR += Mathf.Max(rightHandPos.y - previousHandPosR.y, 0) * movementMultiplier;

        // Stored positions make the next call measure only the change since this one, and downward
        // moves add nothing.
        previousHandPosL = leftHandPos;
        previousHandPosR = rightHandPos;

        // Returns 0 unless both scores are positive, so one hand alone never triggers.
        if (movementL > 0 && movementR > 0) {
            return (movementL > movementR) ? movementL : movementR;
        } else {
            return 0.0f;
        }

    }
}
