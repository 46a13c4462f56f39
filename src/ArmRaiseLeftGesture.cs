/*
 * Scores a raised left elbow by its height above the hip midpoint, taken as a fraction of the
 * hip-to-shoulder span.
 */
using UnityEngine;

public class ArmRaiseLeftGesture : GenericGesture
{
    public string Name
    {
        get { return "armraiseleft"; }
    }

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        float handY = pose.joints[(int)Joints.LeftElbow].position.y;
        float hipY = pose.GetHipAveragePosition().y;
        float distance = pose.GetShoulderAveragePosition().y - hipY;

        // A fraction of 0.55 maps to 0 and about 1.26 maps to 1; a fraction of 1.0 gives 0.45 *
        // 1.4 = 0.63.
        return Mathf.Clamp01(((handY - hipY) / distance - 0.55f) * 1.4f);
    }
}
