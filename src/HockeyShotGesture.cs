/*
 * Tracks upward movement of each hand as a decaying score and returns the larger of the two,
 * showing it in the debug text when one is set.
 */
using UnityEngine;
using TMPro;

public class HockeyShotGesture : GenericGesture {
    public TextMeshProUGUI debugText;

    public string Name { get { return "hockeyshot"; } }

    float movementReduction = 10;
    float movementMultiplier = 7;

    Vector3 leftHandPreviousPos;
    Vector3 rightHandPreviousPos;
    float leftHandMovement = 0;
    float rightHandMovement = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 leftHandPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        // Decay uses unscaled delta time, so it stays at 10 per second when Time.timeScale
        // changes. Each rise adds the y change times 7; for example, 0.1 adds 0.7.
        leftHandMovement = Mathf.Max(leftHandMovement - movementReduction * Time.unscaledDeltaTime, 0);
        leftHandMovement += Mathf.Max(leftHandPos.y - leftHandPreviousPos.y, 0) * movementMultiplier;
        leftHandPreviousPos = leftHandPos;

        Vector2 rightHandPos = pose.joints[(int)Joints.RightHand].position.ToVector2();
        rightHandMovement = Mathf.Max(rightHandMovement - movementReduction * Time.unscaledDeltaTime, 0);
        rightHandMovement += Mathf.Max(rightHandPos.y - rightHandPreviousPos.y, 0) * movementMultiplier;
        rightHandPreviousPos = rightHandPos;

        // Taking the maximum lets either hand alone trigger the shot. Neither score is capped.
        float movement = Mathf.Max(leftHandMovement, rightHandMovement);

        if (debugText) {
            debugText.text = movement.ToString("0.000");
        }

        return movement;
    }
}
