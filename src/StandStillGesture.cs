using UnityEngine;

public class StandStillGesture : GenericGesture
{
    public string Name { get { return "standstill"; } }

    public float GetProgress(GenericPoseData pose)
    {
        float leftHand = pose.joints[(int)GenericJointType.leftHand].position.y;
        float rightHand = pose.joints[(int)GenericJointType.rightHand].position.y;
        float leftElbow = pose.joints[(int)GenericJointType.leftElbow].position.y;
        float rightElbow = pose.joints[(int)GenericJointType.rightElbow].position.y;
        float torso = pose.joints[(int)GenericJointType.baseSpine].position.y;
        float torsoX = pose.joints[(int)GenericJointType.baseSpine].position.x;
        float headX = pose.joints[(int)GenericJointType.neck].position.x;

        // Both hands below their elbows and less than 0.25 above the spine base, with spine and
        // neck within 0.1 of x = 0.
        if(leftElbow > leftHand && rightElbow > rightHand && leftHand < torso + 0.25f &&
           rightHand < torso + 0.25f && Mathf.Abs(torsoX) < 0.1f && Mathf.Abs(headX) < 0.1f)
        {
            return 1f;
        }

        return 0;
    }
}
