/*
 * Uses the same score as the left raise but reads the right elbow: its height above the hip
 * midpoint over the hip-to-shoulder span, mapped linearly.
 */
using UnityEngine;

public class ArmRaiseRightGesture : GenericGesture
{
    public string Name
    {
        get { return "armraiseright"; }
    }

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        float handY = pose.joints[(int)Joints.RightElbow].position.y;
        
        float hipY = pose.GetHipAveragePosition().y;
        float distance = pose.GetShoulderAveragePosition().y - hipY;

        // A fraction of 0.55 maps to 0 and about 1.26 maps to 1; a fraction of 0.9 gives 0.35 *
        // 1.4 = 0.49.
        return Mathf.Clamp01(((handY - hipY) / distance - 0.55f) * 1.4f);
    }
}
