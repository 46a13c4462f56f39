/*
 * Works out to the left hand's y divided by the shoulder's y plus 0.05. For example, hand 0.6 and
 * shoulder 0.55 give 1.0.
 */
using UnityEngine;

public class RaiseLeftHandGesture : GenericGesture {
    public string Name { get { return "raiseLeftHand"; } }

    public float GetProgress(GenericPoseData pose) {
        float leftHand = pose.joints[(int)Joints.LeftHand].position.y;
        float shoulder = pose.joints[(int)Joints.LeftShoulder].position.y + 0.05f;

        return 1f - ((shoulder - leftHand) / shoulder);
    }
}
