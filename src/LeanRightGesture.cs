/*
 * Returns a signed lean value: the x from GetShoulderAveragePosition minus SpineBase x, divided by
 * 0.3. A 0.08 dead zone is removed and the remainder rescaled; the result is not clamped.
 */
using UnityEngine;

public class LeanRightGesture : GenericGesture {
    private float distance = 0.3f; // range from shoulders that counts as lean, smaller the number the more sensitive
    private float deadzone = 0.08f;


    public string Name { get { return "leanright"; } }

    public float GetProgress(GenericPoseData pose) {
        float x = pose.joints[(int)Joints.SpineBase].position.x;
        float shoulderX = pose.GetShoulderAveragePosition().x;
        float returnVal = (shoulderX - x) / distance;

        // Values within 0.08 of zero become 0, and others move 0.08 toward zero before dividing by
        // 0.92. For example, a 0.15 offset gives 0.5, then 0.42, then about 0.457.
        if ((returnVal < 0.0f) && (returnVal > -deadzone) || ((returnVal >= 0.0f) && (returnVal < deadzone))) {
            returnVal = 0.0f;
        } else if (returnVal < 0.0f) {
            returnVal += deadzone;
        } else if (returnVal > 0.0f) {
            returnVal -= deadzone;
        }

        returnVal = returnVal / (1 - deadzone);

        return returnVal;
    }
}
