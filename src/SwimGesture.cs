/*
 * Scores the vertical gap between the two hands times 0.75, clamped to 0..1, so a gap of 1.33 or
 * more gives 1.
 */
using UnityEngine;

public class SwimGesture : GenericGesture
{
    public string Name { get { return "swim"; } }

    public float GetProgress(GenericPoseData pose)
    {
        float leftWrist = pose.joints[(int)Joints.LeftHand].position.y;
        float rightWrist = pose.joints[(int)Joints.RightHand].position.y;
        return Mathf.Clamp01(Mathf.Abs(leftWrist - rightWrist) * 0.75f);
    }
}
