/*
 * Detects steps from body motion. The frame-to-frame travel of both hips and both shoulders is
 * summed into a slowly decaying score, and each time the score reaches 1 the method returns 1 once
 * and resets it.
 */
using Mibelia;
using UnityEngine;

public class StepGesture : GenericGesture
{
    private float stepHeight = 0.04f;
    private float movementReduction = 0.1f;

    /// <summary>
    /// Previous positions start at the origin, so the first call adds each joint's full distance
    /// from it.
    /// </summary>
    private Vector3 previousLeftHipPos;
    private Vector3 previousRightHipPos;
    private Vector3 previousLeftShoulderPos;
    private Vector3 previousRightShoulderPos;

    private float movement = 0f;

    public string Name { get { return "step"; } }

    public float GetProgress(GenericPoseData pose)
    {
        if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null) //config :D
        {
            stepHeight = JSONHandler.instance.currentConfig.AdditionalSettings.stepHeight;
        }

        Vector3 leftHip = pose.joints[(int)Joints.LeftHip].position.ToVector3();
        Vector3 rightHip = pose.joints[(int)Joints.RightHip].position.ToVector3();
        Vector3 leftShoulder = pose.joints[(int)Joints.LeftShoulder].position.ToVector3();
        Vector3 rightShoulder = pose.joints[(int)Joints.RightShoulder].position.ToVector3();

        // Decay is only 0.1 per second, so 1 unit of total travel fires even when spread over
        // several seconds, for example four joints each moving 0.25.
        movement = Mathf.Max(0, movement - movementReduction * Time.deltaTime);
        movement += Vector3.Distance(leftHip, previousLeftHipPos);
        movement += Vector3.Distance(rightHip, previousRightHipPos);
        movement += Vector3.Distance(leftShoulder, previousLeftShoulderPos);
        movement += Vector3.Distance(rightShoulder, previousRightShoulderPos);

        previousLeftHipPos = leftHip;
        previousRightHipPos = rightHip;
        previousLeftShoulderPos = leftShoulder;
        previousRightShoulderPos = rightShoulder;

        Debug.Log(movement);

        if (movement >= 1)
        {
            // After a reset, the next step has to build a full unit again.
            movement = 0;

            return 1f;
        }

        return 0f;
    }
}
