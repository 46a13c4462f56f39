/*
 * Mirror of the left step's default mode: right foot height above the left, divided by the step
 * height from config when present (else 0.04). Unclamped, and negative when the right foot is
 * lower.
 */
using Mibelia;
using UnityEngine;

public class StepRightGesture : GenericGesture
{
    private float stepHeight = 0.04f;

    public string Name { get { return "stepright"; } }

    public float GetProgress(GenericPoseData pose)
    {
        if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null) //config :D
        {
            stepHeight = JSONHandler.instance.currentConfig.AdditionalSettings.stepHeight;
        }

        float leftFoot = pose.joints[(int)Joints.LeftFoot].position.y;
        float rightFoot = pose.joints[(int)Joints.RightFoot].position.y;
        return (rightFoot - leftFoot) / stepHeight;
    }
}
