/*
 * Returns 1 when both hands hang below their elbows and below a point 0.25 above the spine base,
 * and both the spine base and the spine-shoulder joint lie within 0.1 of x = 0; otherwise 0.
 */
using UnityEngine;

public class StandStillGesture : GenericGesture
{
    public string Name { get { return "standstill"; } }

    public float GetProgress(GenericPoseData pose)
    {
        float leftHand = pose.joints[(int)Joints.LeftHand].position.y;
        float rightHand = pose.joints[(int)Joints.RightHand].position.y;
        float leftElbow = pose.joints[(int)Joints.LeftElbow].position.y;
        float rightElbow = pose.joints[(int)Joints.RightElbow].position.y;
        float torso = pose.joints[(int)Joints.SpineBase].position.y;
        float torsoX = pose.joints[(int)Joints.SpineBase].position.x;
        float headX = pose.joints[(int)Joints.SpineShoulder].position.x;

        // The x checks use absolute positions, so standing off the horizontal center returns 0.
        if(leftElbow > leftHand && rightElbow > rightHand && leftHand < torso + 0.25f &&
           rightHand < torso + 0.25f && Mathf.Abs(torsoX) < 0.1f && Mathf.Abs(headX) < 0.1f)
        {
            return 1f;
        }

        return 0;
    }
}
