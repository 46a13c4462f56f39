/*
 * Scores a two-handed throw as the upward motion of the hands' average height, built up over
 * frames and capped at 1.1. The decay of 8 per second runs every frame before the checks, so the
 * score fades while the hands are low. Even so, 0 is returned whenever either hand is not at least
 * 0.1 above its shoulder.
 */
using UnityEngine;
using System.Linq;

public class BasketballThrowGesture : GenericGesture
{
    public string Name
    {
        get { return "basketballthrow"; }
    }

    float previousHandPosAvg;
    float handOverShoulder = 0.1f;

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
        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0f);

        // Not high enough
        if (handLeft.y - handOverShoulder < pose.joints[(int)Joints.LeftShoulder].position.ToVector2().y)
        {
            return 0f;
        }

        // Not high enough
        if (handRight.y - handOverShoulder < pose.joints[(int)Joints.RightShoulder].position.ToVector2().y)
        {
            return 0f;
        }

        // The previous average advances only on frames where both hands are high, so the first
        // high frame is compared with an older value, or with 0 at start.
        float handPosAvg = (handLeft.y + handRight.y) * 0.5f;

        movement += Mathf.Max(handPosAvg - previousHandPosAvg, 0f) * movementMultiplier;
        // The cap lets the score pass 1 slightly; a score of 1.0 plus a 0.05 rise would give 1.4,
        // which is capped to 1.1.
        movement = Mathf.Min(movement, 1.1f);

        previousHandPosAvg = handPosAvg;

        return movement;
    }
}
