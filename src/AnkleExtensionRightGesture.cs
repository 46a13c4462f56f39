/*
 * Scores right ankle extension as the right toe's height above the right foot divided by 0.1, with
 * no clamping, so a 0.05 rise gives 0.5 and a toe below the foot gives a negative value.
 */
using UnityEngine;

public class AnkleExtensionRightGesture : GenericGesture
{
    public string Name
    {
        get { return "ankle_extension_right"; }
    }

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        float footY = pose.joints[(int)Joints.RightFoot].position.y;
        float progress = (pose.joints[(int)Joints.RightToe].position.y - footY) / 0.1f;
        
        return progress;
    }
}
