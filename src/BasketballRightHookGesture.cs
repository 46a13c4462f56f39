/*
 * Mirrors the left hook for the right hand, with a slower decay of 6 per second. The score resets
 * when the right hand is more than 0.3 below the left shoulder, and it returns 0 unless the right
 * hand is 0.1 above the left.
 */
using UnityEngine;
using System.Linq;

public class BasketballRightHookGesture : GenericGesture
{
    public string Name
    {
        get { return "basketballRightHook"; }
    }

    float previousHandPos;

    float movementReduction = 6f;
    float movementMultiplier = 8f;
    float movement;

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        Vector2 handLeft = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 handRight = pose.joints[(int)Joints.RightHand].position.ToVector2();

        if (handRight.y < pose.joints[(int)Joints.LeftShoulder].position.ToVector2().y - 0.3f)
        {
            movement = 0f;
            return movement;
        }

        if ((handRight.y - handLeft.y) < 0.1f)
        {
            // Not low enough
            return 0f;
        }

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0f);
        // A 0.05 rise adds 0.4, while at 60 fps the decay removes 0.1 per frame.
        movement += Mathf.Max(handRight.y - previousHandPos, 0f) * movementMultiplier;

        previousHandPos = handRight.y;

        return movement;
    }
}
