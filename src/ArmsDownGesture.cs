/*
 * Returns 1 when both arms hang down and 0 otherwise, judging elbows and hands in 2D after
 * removing the torso's sideways tilt. Each point is rotated about the spine base so that the line
 * from spine base to spine shoulder points straight up. After that, each hand must be below its
 * elbow and less than 0.3 above the spine base.
 */
using UnityEngine;

public class ArmsDownGesture : GenericGesture
{
    public string Name
    {
        get { return "armsdown"; }
    }

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        Vector2 upperLeft = pose.joints[(int)Joints.LeftElbow].position.ToVector2();
        Vector2 upperRight = pose.joints[(int)Joints.RightElbow].position.ToVector2();
        Vector2 lowerLeft = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 lowerRight = pose.joints[(int)Joints.RightHand].position.ToVector2();
        
        Vector2 spineBase = pose.joints[(int)Joints.SpineBase].position.ToVector2();
        Vector2 spine = pose.joints[(int)Joints.SpineShoulder].position.ToVector2();
        
        // Rotate based on tilt
        Quaternion rotate = Quaternion.AngleAxis(-Vector2.SignedAngle(Vector2.up, spine - spineBase), Vector3.forward);

        // Subtracting and re-adding the spine base makes it the pivot. The rotation is about the z
        // axis, so for a spine leaning 10 degrees counterclockwise every point turns 10 degrees
        // back; the cast keeps x and y.
        upperLeft = (Vector2)(rotate * (upperLeft - spineBase)) + spineBase;
        upperRight = (Vector2)(rotate * (upperRight - spineBase)) + spineBase;
        lowerLeft = (Vector2)(rotate * (lowerLeft - spineBase)) + spineBase;
        lowerRight = (Vector2)(rotate * (lowerRight - spineBase)) + spineBase;

        if (upperLeft.y > lowerLeft.y
            && upperRight.y > lowerRight.y
            && lowerLeft.y < spineBase.y + 0.3f
            && lowerRight.y < spineBase.y + 0.3f)
        {
            return 1f;
        }
        else
        {
            return 0f;
        }
    }
}
