/*
 * Scores upward left hand motion that happens below the left shoulder, decaying 10 per second and
 * adding 8 times each rise in y.
 */
using UnityEngine;

public class LowThrowLeftGesture : GenericGesture {
    public string Name { get { return "lowthrowleft"; } }

    float movementReduction   = 10;
    float movementMultiplier  = 8;

    Vector3 previousHandPos;
    float movement = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 handPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        // Above the shoulder it returns 0 without touching the score or the stored position. The
        // next call below the shoulder therefore measures from the last position below it, and the
        // score resumes without having decayed.
        if (handPos.y > pose.joints[(int)Joints.LeftShoulder].position.ToVector2().y) {
            return 0;
        }

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        movement += Mathf.Max(handPos.y - previousHandPos.y, 0) * movementMultiplier;

        previousHandPos = handPos;

        return movement;
    }
}
