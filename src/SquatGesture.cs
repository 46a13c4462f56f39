/*
 * Turns foot, knee, hip and shoulder heights into squat progress, using one of five formulas
 * chosen by a version number. On every call, version, deepness and deadzone are reloaded from the
 * current config when one exists. Versions 2 to 5 lerp toward the raw value from the previous
 * progress and clamp the result. Version 1 returns its value unsmoothed and unclamped. Any other
 * version returns 0. Versions 3 to 5 read body measurements from the pose manager singleton.
 */
using Mibelia;
using UnityEngine;

public class SquatGesture : GenericGesture
{
    private float deepness = 0.3f;
    private float deadzone = 0.2f;
    private float smoothFactor = 7f;

    /// <summary>
    /// Smoothed output carried between calls and shared by all versions, so switching version
    /// starts from the old value.
    /// </summary>
    private float progress = 0f;

    private int version = 2; //default

    public string Name { get { return "squat"; } }

    public float GetProgress(GenericPoseData pose)
    {
        if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null) //config :D
        {
            version = JSONHandler.instance.currentConfig.AdditionalSettings.squatGestureVersion;
            deepness = JSONHandler.instance.currentConfig.AdditionalSettings.squatDeepness;
            deadzone = JSONHandler.instance.currentConfig.AdditionalSettings.squatDeadzone;
        }

        float leftFoot = pose.joints[(int)Joints.LeftFoot].position.y;
        float rightFoot = pose.joints[(int)Joints.RightFoot].position.y;
        // Negated height of the lower foot; only version 1 reads it.
        float floorHeight = -Mathf.Min(leftFoot, rightFoot);

        switch (version)
        {
            case 1:
                // Lower foot at -1.2 gives floorHeight 1.2 and a result of (1.5 - 1.2) / 0.3 = 1,
                // unclamped.
                return (1.5f - floorHeight) / deepness;

            case 2:
                // Uses the knee on the side of the lower foot.
                if (leftFoot < rightFoot)
                {
                    float hipPos = pose.GetHipAveragePosition().y;
                    float kneePos = pose.joints[(int)Joints.LeftKnee].position.y;
                    // Standing with hip 0, knee -0.45 and foot -0.9 gives dist -0.45 and
                    // footHipDist -0.45, so the raw result is 1 - 1 = 0. With the hip down at knee
                    // height, dist is 0 and the result is 1.
                    float dist = kneePos - hipPos;
                    float footHipDist = leftFoot - kneePos;

                    // Avoids dividing by zero when foot and knee report the same height.
                    if (footHipDist == 0f)
                    {
                        footHipDist = 0.5f;
                    }

                    float result1 = 1.0f - dist / footHipDist;

                    // Deadzone remap: with deadzone 0.2, raw 0.6 becomes (0.6 - 0.2) / 0.8 = 0.5,
                    // then 0.5 / 0.3 ≈ 1.67 with default deepness, which clamps to 1 once
                    // smoothing catches up.
                    result1 -= deadzone;
                    result1 /= 1.0f - deadzone;

                    result1 /= deepness;

                    // The lerp factor is unscaled delta times 7. At 60 fps, progress closes about
                    // 12% of the gap per call, and it still moves when time scale is 0.
                    progress = Mathf.Lerp(progress, result1, Time.unscaledDeltaTime * smoothFactor);
                }
                else
                {
                    // Same computation using the right knee and right foot.
                    float hipPos = pose.GetHipAveragePosition().y;
                    float kneePos = pose.joints[(int)Joints.RightKnee].position.y;
                    float dist = kneePos - hipPos;
                    float footHipDist = rightFoot - kneePos;

                    if (footHipDist == 0f)
                    {
                        footHipDist = 0.5f;
                    }

                    float result1 = 1.0f - dist / footHipDist;

                    result1 -= deadzone;
                    result1 /= 1.0f - deadzone;

                    result1 /= deepness;

                    progress = Mathf.Lerp(progress, result1, Time.unscaledDeltaTime * smoothFactor);
                }

                return Mathf.Clamp01(progress);

            case 3:
                float shoulderAvgPos = pose.GetShoulderAveragePosition().y;
                float hipAvgPos = pose.GetHipAveragePosition().y;
                // Hip minus shoulder height is negative for an upright body, and the foot-to-hip
                // gap is negative too, so their ratio gives leg length in torso units.
                float torsoDist = (hipAvgPos - shoulderAvgPos);
                float leftDist = pose.joints[(int)Joints.LeftFoot].position.y;
                float rightDist = pose.joints[(int)Joints.RightFoot].position.y;
                float floorDist = Mathf.Min(leftDist, rightDist);
                float footHipDist3 = (floorDist - hipAvgPos) / torsoDist;
                // A ratio equal to the manager's legRatio gives 0, and 0.75 of it gives 1, before
                // dividing by deepness.
                float result = (1f - footHipDist3 / GenericPoseManager.instance.legRatio) * 4f;
                result /= deepness;

                progress = Mathf.Lerp(progress, result, Time.unscaledDeltaTime * smoothFactor);

                return Mathf.Clamp01(progress);

            case 4:
                float shoulderAvgPos2 = pose.GetShoulderAveragePosition().y;
                float leftDist2 = pose.joints[(int)Joints.LeftFoot].position.y;
                float rightDist2 = pose.joints[(int)Joints.RightFoot].position.y;
                float floorDist2 = Mathf.Min(leftDist2, rightDist2);
                // Shoulder height above the lower foot, compared with the manager's length. At 0.9
                // of that length the result is (1 - 0.9) * 10 = 1; deepness is not applied here.
                float shoulderFloorDist = shoulderAvgPos2 - floorDist2;
                float result2 = (1f - shoulderFloorDist / GenericPoseManager.instance.length) * 10f;
                progress = Mathf.Lerp(progress, result2, Time.unscaledDeltaTime * smoothFactor);
                return Mathf.Clamp01(progress);

            case 5:
                float hipAvgPos5 = pose.GetHipAveragePosition().y;
                float leftKneePos5 = pose.joints[(int)Joints.LeftKnee].position.y;
                float rightKneePos5 = pose.joints[(int)Joints.RightKnee].position.y;
                float lowestKneePos5 = Mathf.Min(leftKneePos5, rightKneePos5);
                // Hip-to-lower-knee height in units of the manager's upper leg length. Standing
                // gives about 1 and a result of 0; hip at knee height gives 1.5 before deepness.
                float kneeHipDist5 = (hipAvgPos5 - lowestKneePos5) / GenericPoseManager.instance.upperLegLength;
                float result5 = (1f - kneeHipDist5) * 1.5f;
                result5 /= deepness;
                progress = Mathf.Lerp(progress, result5, Time.unscaledDeltaTime * smoothFactor);
                // This version clamps to 0..5 instead of 0..1.
                return Mathf.Clamp(progress, 0, 5);
        }
        return 0f;
    }
}
