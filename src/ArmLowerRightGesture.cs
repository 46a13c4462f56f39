/*
 * Mirrors the left-arm score. The right hand must be at least 0.5 toward positive x from the spine
 * base and at least 0.1 below the right shoulder, or the score is 0.
 */
using UnityEngine;

public class ArmLowerRightGesture : GenericGesture
{
    public string Name
    {
        get { return "armlowerright"; }
    }

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        float handY = pose.joints[(int)Joints.RightHand].position.y;
        float handX = pose.joints[(int)Joints.RightHand].position.x;
        float shoulderY = pose.joints[(int)Joints.RightShoulder].position.y;
        float shoulderX = pose.joints[(int)Joints.RightShoulder].position.x;
        
        float spineX = pose.joints[(int)Joints.SpineBase].position.x;

        if (handX - spineX < 0.5f)
        {
            // Not close enough
            return 0f;
        }

        if (shoulderY - handY < 0.1f)
        {
            // Not low enough
            return 0f;
        }

        // Drop times 0.8 plus outward reach past the shoulder times 2, clamped to 0..1; a drop of
        // 0.2 and a reach of 0.3 give 0.16 + 0.6 = 0.76.
        return Mathf.Clamp01((shoulderY - handY) * 0.8f + (handX - shoulderX) * 2f);
    }
}
