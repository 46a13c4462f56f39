/*
 * Returns 1 when both elbows and both hands are above SpineBase in y, each hand lies inward of its
 * elbow, and the hands are within 0.2 in x or crossed; otherwise it returns 0.
 */
using UnityEngine;

public class HugGesture : GenericGesture {
    public string Name { get { return "hug"; } }

    public float GetProgress(GenericPoseData pose) {
        // The shoulder1 and shoulder2 variables hold the left and right elbow joints.
        Vector2 shoulder1 = pose.joints[(int)Joints.LeftElbow].position.ToVector2();
        Vector2 shoulder2 = pose.joints[(int)Joints.RightElbow].position.ToVector2();
        Vector2 hand1     = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 hand2     = pose.joints[(int)Joints.RightHand].position.ToVector2();
        float headY       = pose.joints[(int)Joints.SpineBase].position.y;

        bool condition1 = shoulder1.y > headY;
        // Inward means the left hand's x is greater than the left elbow's and the right hand's x
        // is less than the right elbow's.
        bool condition2 = shoulder1.x < hand1.x;
        bool condition3 = shoulder2.y > headY;
        bool condition4 = shoulder2.x > hand2.x;
        bool condition5 = hand1.y > headY;
        bool condition6 = hand2.y > headY; 

        if (condition1 && condition2 && condition3 && condition4 && condition5 && condition6) {
            // The second test catches crossed arms, with the right hand left of the left hand,
            // whatever the gap between them.
            if (Mathf.Abs(hand1.x - hand2.x) < 0.2f || hand2.x < hand1.x) {
                return 1.0f;
            }
        
        }

        return 0.0f;
    }
}
