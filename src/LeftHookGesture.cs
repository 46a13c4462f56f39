/*
 * Scores left hand movement toward higher x as a value that decays 10 per second and grows by 8
 * times each call's x increase. It is shown in the debug text when one is set.
 */
using UnityEngine;
using TMPro;

public class LeftHookGesture : GenericGesture {
    public TextMeshProUGUI debugText;

    public string Name { get { return "lefthook"; } }

    float movementReduction = 10;
    float movementMultiplier = 8;

    Vector3 previousHandPos;
    float movement = 0;

    public float GetProgress(GenericPoseData pose) {
        Vector2 handPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        // Moves toward lower x add nothing. For example, a 0.05 rise in x adds 0.4, and the score
        // is not capped.
        movement += Mathf.Max(handPos.x - previousHandPos.x, 0) * movementMultiplier;

        previousHandPos = handPos;

        if (debugText) {
            debugText.text = movement.ToString();
        }

        return movement;
    }
}
