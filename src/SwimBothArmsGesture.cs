/*
 * Takes the smaller of the two hands' vertical distances from mean hip height, times 0.75 and
 * unclamped, so one hand near hip height keeps the score low.
 */
using UnityEngine;

public class SwimBothArmsGesture : GenericGesture
{
    public string Name { get { return "swimBothArms"; } }

    public float GetProgress(GenericPoseData pose)
    {
        float leftWrist = pose.joints[(int)Joints.LeftHand].position.y;
        float rightWrist = pose.joints[(int)Joints.RightHand].position.y;
        float hipAvg = (pose.joints[(int)Joints.LeftHip].position.y + pose.joints[(int)Joints.RightHip].position.y) * 0.5f;
        return Mathf.Min(Mathf.Abs(leftWrist - hipAvg), Mathf.Abs(rightWrist - hipAvg)) * 0.75f;
    }
}
