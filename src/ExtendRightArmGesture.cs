/*
 * Returns 1 when the right hand is more than 0.8 units right of the right shoulder in x, otherwise
 * 0.
 */
using UnityEngine;

public class ExtendRightArmGesture : GenericGesture {
    public string Name { get { return "extendRightArm"; } }

    public float GetProgress(GenericPoseData pose) {
        Vector2 handPos  = pose.joints[(int)Joints.RightHand].position.ToVector2();
        // With the shoulder at x -0.2 the line sits at 0.6, so a hand at x 0.7 returns 1.
        Vector2 shoulder = pose.joints[(int)Joints.RightShoulder].position.ToVector() + new Vector2(0.8f, 0.0f);

        if (handPos.x > shoulder.x) {
            return 1.0f;
        }

        return 0.0f;
    }
}
