/*
 * Detects a calibration pose per user and, once it is held, writes measured leg lengths into the
 * pose manager. Settings are taken from the JSON config when one is loaded. In wave mode, one
 * wrist 0.45 above the shoulder midpoint gives full progress at once. Otherwise, both elbows and
 * wrists must be above the height threshold and the wrists spread past plus or minus handWidth,
 * and progress grows over duration seconds. Leg samples build up while progress is above 0 and are
 * cleared when it drops.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Holds the state kept per user between frames: leg samples gathered while the pose holds, when
/// the current attempt started, the last progress and the hand x values at the last reset.
/// </summary>
public class CalibrationData
{
    public List<float> upperLegLengths = new List<float>();
    public List<float> lowerLegLengths = new List<float>();

    public float startTime;
    public float progress;

    public float lastLeftHandX;
    public float lastRightHandX;
}

public class CalibrationGesture : GenericGesture
{
    /// <summary>
    /// Keyed by pose.userIndex. Entries are created the first time a user is seen and are not
    /// removed here.
    /// </summary>
    public Dictionary<int, CalibrationData> userCalibrationData;

    public CalibrationGesture()
    {
        userCalibrationData = new Dictionary<int, CalibrationData>();
    }

    public string Name
    {
        get { return "calibration"; }
    }

    private bool allowRecalibration = true;
    private float duration = 1f;
    /// <summary>
    /// This offset is added to shoulder height, so the default of -0.7 lets elbows and wrists sit
    /// up to 0.7 below the shoulders.
    /// </summary>
    private float handHeight = -0.7f;
    private float handWidth = 0.6f;
    private bool waveToCalibrate = true;
    
    public float GetProgress(GenericPoseData pose)
    {
        // This check uses allowRecalibration from before this frame's config read, which happens
        // just after it.
        if (GenericPoseManager.instance.UserCalibrated &&
            !allowRecalibration)
        {
            return 0f;
        }
        
        if (Mibelia.JSONHandler.instance != null && Mibelia.JSONHandler.instance.currentConfig != null)
        {
            allowRecalibration = Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings.allowRecalibration;
            waveToCalibrate = Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings.waveToCalibrate;
            
            duration = Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings.calibrationDuration;
            handHeight = Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings.calibrationHandHeight;
            handWidth = Mibelia.JSONHandler.instance.currentConfig.AdditionalSettings.calibrationHandWidth;
        }
        
        float shoulderY = pose.GetShoulderAveragePosition().y;

        float handY = shoulderY;
        float leftHandY = pose.joints[(int)Joints.LeftElbow].position.y;
        float rightHandY = pose.joints[(int)Joints.RightElbow].position.y;
        float wristLeftY = pose.joints[(int)Joints.LeftHand].position.y;
        float wristRightY = pose.joints[(int)Joints.RightHand].position.y;
        // With shoulders at y 1 and the default offset, the threshold is 0.3. The names leftHandY
        // and rightHandY hold elbow heights.
        float heightOffset = handY + handHeight;
        
        float wristLeftX = pose.joints[(int)Joints.LeftHand].position.x;
        float wristRightX = pose.joints[(int)Joints.RightHand].position.x;

        float progress = 0f;
        
        // Create the user specific data class if needed
        if (!userCalibrationData.ContainsKey(pose.userIndex))
        {
            userCalibrationData.Add(pose.userIndex, new CalibrationData());
        }
        CalibrationData d = userCalibrationData[pose.userIndex];


        if (waveToCalibrate)
        {
            progress = (wristLeftY > shoulderY + 0.45f || wristRightY > shoulderY + 0.45f) ? 1f : 0f;
        }
        else
        {
            if (leftHandY > heightOffset &&
                rightHandY > heightOffset &&
                wristLeftY > heightOffset &&
                wristRightY > heightOffset &&
                wristLeftX < -handWidth &&
                wristRightX > handWidth)
            {
                // startTime was last set on a frame with zero progress, so this counts seconds
                // since the pose began; 0.5 s into a 1 s duration gives 0.5.
                progress = Mathf.Clamp01((Time.time - d.startTime) / duration);
            }
        }

        if (progress > 0f)
        {
            // Keeps the stored progress from dropping while the pose is held; neither mode
            // exceeds 1.
            progress = Mathf.Max(progress, d.progress);
        }

        if (progress <= 0f)
        {
            // Any frame without the pose restarts the timer and discards the samples, so
            // calibration needs one unbroken hold.
            d.startTime = Time.time;
            d.progress = 0f;
            d.upperLegLengths.Clear();
            d.lowerLegLengths.Clear();

            d.lastLeftHandX = wristLeftX;
            d.lastRightHandX = wristRightX;
        }
        else
        {
            float hipCenterY = pose.GetHipAveragePosition().y;
            float footY = pose.joints[(int)Joints.LeftFoot].position.y;
            float heelY = pose.joints[(int)Joints.RightFoot].position.y;
            // The lower foot and the lower knee are used, giving hip-to-knee and knee-to-foot
            // lengths.
            float heelMin = Mathf.Min(footY, heelY);
            float kneeCenterY = pose.joints[(int)Joints.LeftKnee].position.y;
            float kneeY = pose.joints[(int)Joints.RightKnee].position.y;
            float kneeMin = Mathf.Min(kneeCenterY, kneeY);

            d.upperLegLengths.Add(hipCenterY - kneeMin);
            d.lowerLegLengths.Add(kneeMin - heelMin);
        }
        
        // This fires only on the step up to 1, because d.progress still holds the previous frame's
        // value. The lists are not empty here, since this frame added a sample. The averages are
        // scaled to 90%, and this user becomes primary.
        if (d.progress < 1f && progress >= 1f)
        {
            GenericPoseManager gpm = GenericPoseManager.instance;
            gpm.primaryUser = pose.userIndex;
            gpm.upperLegLength = d.upperLegLengths.Average() * 0.9f;
            gpm.lowerLegLength = d.lowerLegLengths.Average() * 0.9f;
            gpm.UserCalibrated = true;
        }

        d.progress = progress;

        return d.progress;
    }
}
