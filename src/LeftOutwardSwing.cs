/*
 * Scores left hand movement toward lower x, decaying 10 per second and adding 8 times each call's
 * x decrease, and shows it in the debug text when one is set.
 */
using UnityEngine;
using TMPro;

public class LeftOutwardSwing : GenericGesture {
    public TextMeshProUGUI debugText;

    public string Name { get { return "leftoutwardswing"; } }

    float movementReduction = 10;
    float movementMultiplier = 8;

    Vector3 previousHandPos;
    float movement = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 handPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        // For example, x falling from 0.3 to 0.25 adds 0.4. Increases in x add nothing.
        movement += Mathf.Max(previousHandPos.x - handPos.x, 0) * movementMultiplier;

        previousHandPos = handPos;

        if (debugText) {
            debugText.text = movement.ToString();
        }

        return movement;
    }
}
