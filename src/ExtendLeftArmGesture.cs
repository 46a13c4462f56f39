/*
 * Returns 1 when the left hand is more than 0.8 units left of the left shoulder in x, otherwise 0.
 */
using UnityEngine;

public class ExtendLeftArmGesture : GenericGesture {
    public string Name { get { return "extendLeftArm"; } }

    public float GetProgress(GenericPoseData pose) {
        Vector3 handPos  = pose.joints[(int)Joints.LeftHand].position.ToVector3();
        // With the shoulder at x 0.2 the line sits at -0.6, so a hand at x -0.7 returns 1.
        Vector3 shoulder = pose.joints[(int)Joints.LeftShoulder].position.ToVector3() - new Vector3(0.8f, 0.0f, 0.0f);

        if (handPos.x < shoulder.x) {
            return 1.0f;
        }

        return 0.0f;
    }
}
