/*
 * Scores a left step. By default it returns the left foot's height above the right foot divided by
 * the step height, unclamped. In laptop mode, read from config each call, it instead returns a
 * value that ramps between 0 and 1 with hip and shoulder motion and reverses direction at each
 * end.
 */
using Mibelia;
using UnityEngine;

public class StepLeftGesture : GenericGesture
{
    private float stepHeight = 0.04f;

    private bool laptopMode = false;
    private float movementReduction = 0.5f;
    private float movementMultiplier = 3f;

    private Vector3 previousLeftHipPos;
    private Vector3 previousRightHipPos;
    private Vector3 previousLeftShoulderPos;
    private Vector3 previousRightShoulderPos;

    private float movement = 0f;

    /// <summary>
    /// Ramp direction: 1 while rising toward 1, -1 while falling toward 0.
    /// </summary>
    private short dir = 1;

    public string Name { get { return "stepleft"; } }

    public float GetProgress(GenericPoseData pose)
    {
        if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null) //config :D
        {
            stepHeight = JSONHandler.instance.currentConfig.AdditionalSettings.stepHeight;
            laptopMode = JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode;
        }

        if(laptopMode)
        {
			Vector3 leftHip = pose.joints[(int)Joints.LeftHip].position.ToVector3();
			Vector3 rightHip = pose.joints[(int)Joints.RightHip].position.ToVector3();
			Vector3 leftShoulder = pose.joints[(int)Joints.LeftShoulder].position.ToVector3();
			Vector3 rightShoulder = pose.joints[(int)Joints.RightShoulder].position.ToVector3();

			// When dir is -1, the time term pushes the value up by 0.5 per second while motion
			// pulls it down, so it falls only while the body keeps moving. The clamp here runs
			// before the motion is added.
			movement = Mathf.Clamp01(movement - movementReduction * dir * Time.deltaTime);
			movement += Vector3.Distance(leftHip, previousLeftHipPos) * movementMultiplier * dir;
			movement += Vector3.Distance(rightHip, previousRightHipPos) * movementMultiplier * dir;
			movement += Vector3.Distance(leftShoulder, previousLeftShoulderPos) * movementMultiplier * dir;
			movement += Vector3.Distance(rightShoulder, previousRightShoulderPos) * movementMultiplier * dir;

			previousLeftHipPos = leftHip;
			previousRightHipPos = rightHip;
			previousLeftShoulderPos = leftShoulder;
			previousRightShoulderPos = rightShoulder;


            // Going past 1 pins the value at 1 and flips direction; dropping below 0 pins it at 0
            // and flips back.
            if (movement > 1f)
            {
                dir = -1;
                movement = 1;
            }
            else if (movement < 0)
            {
                dir = 1;
                movement = 0;
            }

            return movement;
		}

        float leftFoot = pose.joints[(int)Joints.LeftFoot].position.y;
        float rightFoot = pose.joints[(int)Joints.RightFoot].position.y;
        // With step height 0.04 and the left foot 0.02 above the right, the result is 0.5; a lower
        // left foot gives a negative value.
        return (leftFoot - rightFoot) / stepHeight;
    }
}
