/*
 * Returns a smoothed horizontal speed of the left hand, positive when it moves toward lower x, and
 * shows it in the debug text when one is set.
 */
using UnityEngine;
using TMPro;

public class HockeyAimGesture : GenericGesture {
    public TextMeshProUGUI debugText;

    public string Name { get { return "hockeyaim"; } }

    Vector3 previousHandPos;
    float direction;

    public float GetProgress(GenericPoseData pose) {
        Vector2 handPos = pose.joints[(int)Joints.LeftHand].position.ToVector2();

        // The per-frame x change is scaled by 1000 and blended in with weight deltaTime times 20.
        // For example, a 0.002 move gives a target of 2.
        direction = Mathf.Lerp(direction, (previousHandPos.x - handPos.x) * 1000, Time.deltaTime * 20);

        previousHandPos = handPos;

        if (debugText) {
            debugText.text = direction.ToString("0.000");
        }

        return direction;
    }
}
