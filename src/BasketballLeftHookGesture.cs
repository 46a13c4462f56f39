/*
 * Scores a left hook as upward left-hand motion that builds up and decays over time. The score
 * resets to 0 when the left hand is more than 0.3 below the left shoulder. It returns 0 without
 * changing state unless the left hand is at least 0.1 above the right. Otherwise it decays by 8
 * per second, floors at 0, and adds eight times the hand's rise.
 */
using UnityEngine;
using System.Linq;

public class BasketballLeftHookGesture : GenericGesture
{
    public string Name
    {
        get { return "basketballLeftHook"; }
    }
    
    float previousHandPos;

    float movementReduction = 8f;
    float movementMultiplier = 8f;
    float movement;

    /// <summary>
    /// Calculate progress based on the pose
    /// </summary>
    public float GetProgress(GenericPoseData pose)
    {
        Vector2 handLeft = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 handRight = pose.joints[(int)Joints.RightHand].position.ToVector2();

        if (handLeft.y < pose.joints[(int)Joints.LeftShoulder].position.ToVector2().y - 0.3f)
        {
            movement = 0f;
            return movement;
        }
        
        if ((handLeft.y - handRight.y) < 0.1f)
        {
            // Not low enough
            return 0f;
        }

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0f);
        movement += Mathf.Max(handLeft.y - previousHandPos, 0f) * movementMultiplier;

        // This is updated only on frames that pass both checks, so each rise is measured from the
        // last accepted height.
        previousHandPos = handLeft.y;

        return movement;
    }
}
