/*
 * Scores a left arm lowered out to the side. The left hand must be at least 0.5 toward negative x
 * from the spine base and at least 0.1 below the left shoulder, or the score is 0.
 */
using UnityEngine;

public class ArmLowerLeftGesture : GenericGesture
{
    public string Name
    {
        get { return "armlowerleft"; }
    }

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        float handY = pose.joints[(int)Joints.LeftHand].position.y;
        float handX = pose.joints[(int)Joints.LeftHand].position.x;
        float shoulderY = pose.joints[(int)Joints.LeftShoulder].position.y;
        float shoulderX = pose.joints[(int)Joints.LeftShoulder].position.x;

        if (pose.joints[(int)Joints.SpineBase].position.x - handX < 0.5f)
        {
            // Not close enough
            return 0f;
        }

        if (shoulderY - handY < 0.1f)
        {
            // Not low enough
            return 0f;
        }

        // Drop below the shoulder is weighted 0.8 and sideways reach past it 2, then clamped to
        // 0..1; a drop of 0.5 and a reach of 0.2 give 0.4 + 0.4 = 0.8.
        return Mathf.Clamp01((shoulderY - handY) * 0.8f + (shoulderX - handX) * 2f);
    }
}
