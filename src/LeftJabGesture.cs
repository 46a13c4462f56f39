/*
 * Scores upward left hand movement as a decaying value, but zeroes it while a separate score for
 * movement toward higher x is above 0.5, so sideways motion does not count as a jab. Nothing is
 * reported unless the hand is above SpineShoulder minus 0.1.
 */
using UnityEngine;
using TMPro;

public class LeftJabGesture : GenericGesture {
    public TextMeshProUGUI debugText;

    public string Name { get { return "leftjab"; } }

    float movementReduction = 10;
    float movementMultiplier = 8;

    float hookMovementReduction = 10;
    float hookMovementMultiplier = 8;
    Vector3 previousHandPos;
    float movement = 0;
    float hookMovement = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 handPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 shoulderPos = pose.joints[(int)Joints.SpineShoulder].position.ToVector2();

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        movement += Mathf.Max(handPos.y - previousHandPos.y, 0) * movementMultiplier;

        // The sideways score has its own decay of 10 per second and multiplier of 8, and it keeps
        // building while the upward score is being reset.
        hookMovement = Mathf.Max(hookMovement - hookMovementReduction * Time.deltaTime, 0);
        hookMovement += Mathf.Max(handPos.x - previousHandPos.x, 0) * hookMovementMultiplier;

        // The reset comes after both scores are updated, so a frame with enough sideways motion
        // also discards that frame's upward motion.
        if (hookMovement > 0.5f) {
            movement = 0;
        }

        previousHandPos = handPos;

        if (debugText) {
            debugText.text = movement.ToString();
        }

        // Scores update even while the hand is low, so a score that has not yet decayed shows once
        // the hand rises.
        if (handPos.y > shoulderPos.y - 0.1f) {
            return movement;
        } else {
            return 0;
        }
    }
}
