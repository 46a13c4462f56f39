/*
 * Returns 1 when the two wrists are within 0.4 of each other vertically, and 0 otherwise.
 */
using UnityEngine;

public class ClimbGesture : GenericGesture
{
    public string Name
    {
        get { return "climb"; }
    }
    
    readonly float height = 0.4f;

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        Vector2 wristLeft = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 wristRight = pose.joints[(int)Joints.RightHand].position.ToVector2();

        // Dividing by 0.4 and comparing with 1 is the same as testing the gap against 0.4; a 0.5
        // gap gives 1.25, so the result is 0.
        if (Mathf.Abs(wristLeft.y - wristRight.y) / height > 1f)
        {
            return 0f;
        }

        return 1f;
    }
}
