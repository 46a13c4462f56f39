/*
 * Defines the pose data model and a persistent singleton that chooses which tracked user's pose
 * the rest of the program reads. Each frame the manager takes every pose from the decoder, or uses
 * its own pose under key 1 in keyboard mode. A user counts as detected if any pose is complete.
 * The manager keeps or reselects the primary user and exposes that pose, or a fresh default one,
 * as Pose. It also throttles logging, writes debug text, and holds body lengths that the
 * calibration code writes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Serializable x, y, z point; the 2D constructor sets z to 0.
/// </summary>
[System.Serializable]
public class GenericPoseDataPosition
{
    public float x;
    public float y;
    public float z;

    public GenericPoseDataPosition(float x, float y, float z = 0)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public GenericPoseDataPosition(Vector2 position)
    {
        this.x = position.x;
        this.y = position.y;
        this.z = 0;
    }

    public GenericPoseDataPosition(Vector3 position)
    {
        this.x = position.x;
        this.y = position.y;
        this.z = position.z;
    }

    public Vector2 ToVector()
    {
        return new Vector2(this.x, this.y);
    }

    /// <summary>
    /// Like ToVector, this keeps only x and y, but it returns a Vector3 whose z is 0.
    /// </summary>
    public Vector3 ToVector2()
    {
        return new Vector2(this.x, this.y);
    }
    
    public Vector3 ToVector3()
    {
        return new Vector3(this.x, this.y, this.z);
    }

    public override string ToString()
    {
        return "X(" + this.x + "), Y(" + this.y + "), Z(" + this.z + ")";
    }
}

[System.Serializable]
public class GenericJointData
{
    public string name;
    public GenericPoseDataPosition position;

    public GenericJointData(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Gives the 3D vector from rhs to lhs, which the rotation and arm-length code use as a bone
    /// direction.
    /// </summary>
    public static Vector3 operator -(GenericJointData lhs, GenericJointData rhs)
    {
        return lhs.position.ToVector3() - rhs.position.ToVector3();
    }
}

[System.Serializable]
public class GenericPoseData
{
    public long time;
    public GenericJointData[] joints;
    /// <summary>
    /// Set only by Finish. The manager treats a pose as a present user only once this is true.
    /// </summary>
    public bool complete { get; private set; }
    public float distanceFromFloor = 0f;
    public float squatBaseline = 0f;

    /// <summary>
    /// Per-user index for calibration and other data
    /// </summary>
    public int userIndex = 0;

    public GenericPoseData()
    {
        // UTC ticks, in 100 ns units, taken at construction.
        this.time = System.DateTime.UtcNow.Ticks;
        this.joints = new GenericJointData[17];
        
        // Initialize
        string[] names = new string[]
        {
            "SpineBase",
            "SpineMid",
            "SpineShoulder",
            "LeftShoulder",
            "RightShoulder",
            "LeftHip",
            "RightHip",
            "LeftElbow",
            "RightElbow",
            "LeftHand",
            "RightHand",
            "LeftKnee",
            "RightKnee",
            "LeftFoot",
            "RightFoot",
            "LeftToe",
            "RightToe"
        };
        
        // A default standing figure: spine base at the origin, shoulders at y 1 and feet at y -1.
        // Vector3.left / 4 converts to (-0.25, 0).
        Vector2[] defaultPositions = new Vector2[]
        {
            new Vector2(0f, 0f), // SpineBase
            new Vector2(0, 0.5f), // SpineMid
            new Vector2(0, 1f), // SpineShoulder
            new Vector2(-0.25f, 1f), // LeftShoulder
            new Vector2(0.25f, 1f), // RightShoulder
            (Vector3.left / 4), // LeftHip
            new Vector2(0.25f, 0f), // RightHip
            new Vector2(-0.4f, 0.5f), // LeftElbow
            new Vector2(0.4f, 0.5f), // RightElbow
            new Vector2(-0.5f, 0f), // LeftHand
            new Vector2(0.5f, 0f), // RightHand
            new Vector2(-0.2f, -0.5f), // LeftKnee
            new Vector2(0.2f, -0.5f), // RightKnee
            new Vector2(-0.2f, -1f), // LeftFoot
            new Vector2(0.2f, -1f), // RightFoot
            new Vector2(-0.2f, -1f), // LeftToe
            new Vector2(0.2f, -1f) // RightToe
        };

        // Names and default positions are paired by array index.
        for (int i = 0; i < 17; ++i)
        {
            this.joints[i] = new GenericJointData(names[i]);
            this.joints[i].position = new GenericPoseDataPosition(defaultPositions[i]);
        }
    }

    public void Finish()
    {
        this.complete = true;
    }
    
    /// <summary>
    /// Midpoint of the two shoulders; gestures use its y as shoulder height.
    /// </summary>
    public Vector3 GetShoulderAveragePosition()
    {
        Vector3 a = this.joints[(int)Joints.LeftShoulder].position.ToVector3();
        Vector3 b = this.joints[(int)Joints.RightShoulder].position.ToVector3();

        return (a + b) * 0.5f;
    }

    public Vector3 GetHipAveragePosition()
    {
        Vector3 a = this.joints[(int)Joints.LeftHip].position.ToVector3();
        Vector3 b = this.joints[(int)Joints.RightHip].position.ToVector3();

        return (a + b) * 0.5f;
    }

    /// <summary>
    /// Builds rotations from bone directions. The spine uses LookRotation with a forward taken from
    /// the cross product of the hip axis and the spine, and the limbs use FromToRotation from a
    /// rest direction to the bone. Hands, feet and toes keep the default quaternion value.
    /// </summary>
    public Quaternion[] GetJointRotations()
    {
        Quaternion[] rotations = new Quaternion[17];

        rotations[(int)Joints.SpineBase]        = Quaternion.LookRotation(Vector3.Cross(joints[(int)Joints.RightHip] - joints[(int)Joints.LeftHip], joints[(int)Joints.SpineMid] - joints[(int)Joints.SpineBase]), joints[(int)Joints.SpineMid] - joints[(int)Joints.SpineBase]);
        rotations[(int)Joints.SpineMid]         = Quaternion.LookRotation(Vector3.Cross(joints[(int)Joints.RightHip] - joints[(int)Joints.LeftHip], joints[(int)Joints.SpineMid] - joints[(int)Joints.SpineBase]), joints[(int)Joints.SpineShoulder] - joints[(int)Joints.SpineMid]);
        // The spine shoulder shares the mid-spine rotation.
        rotations[(int)Joints.SpineShoulder]    = rotations[(int)Joints.SpineMid];

        rotations[(int)Joints.LeftShoulder]     = Quaternion.FromToRotation(Vector3.left, joints[(int)Joints.LeftElbow]     - joints[(int)Joints.LeftShoulder]);
        rotations[(int)Joints.RightShoulder]    = Quaternion.FromToRotation(Vector3.right, joints[(int)Joints.RightElbow]   - joints[(int)Joints.RightShoulder]);
        
        rotations[(int)Joints.LeftHip]          = Quaternion.FromToRotation(Vector3.down, joints[(int)Joints.LeftKnee]      - joints[(int)Joints.LeftHip]);
        rotations[(int)Joints.RightHip]         = Quaternion.FromToRotation(Vector3.down, joints[(int)Joints.RightKnee]     - joints[(int)Joints.RightHip]);
        
        rotations[(int)Joints.LeftElbow]        = Quaternion.FromToRotation(Vector3.left, joints[(int)Joints.LeftHand]      - joints[(int)Joints.LeftElbow]);
        rotations[(int)Joints.RightElbow]       = Quaternion.FromToRotation(Vector3.right, joints[(int)Joints.RightHand]    - joints[(int)Joints.RightElbow]);

        rotations[(int)Joints.LeftKnee]         = Quaternion.FromToRotation(Vector3.down, joints[(int)Joints.LeftFoot]      - joints[(int)Joints.LeftKnee]);
        rotations[(int)Joints.RightKnee]        = Quaternion.FromToRotation(Vector3.down, joints[(int)Joints.RightFoot]     - joints[(int)Joints.RightKnee]);

        return rotations;
    }
}

public class GenericPoseManager : MonoBehaviour
{
    public static GenericPoseManager instance = null;

    /// <summary>
    /// The first instance becomes the singleton and survives scene loads, while any later instance
    /// destroys its own game object.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);

            UserCalibrated = false;

            Pose = new GenericPoseData();
            poses = new Dictionary<int, GenericPoseData>();
            calibrationValues = new Dictionary<string, List<float>>();
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Log calls per second; 15 allows at most one pose log about every 0.067 s.
    /// </summary>
    public float logRate = 15f;
    private float lastLogTime = 0f;

    public UnityEngine.UI.Text debugText;
    public PoseDecoder decoder;

    public bool UserDetected { get; private set; }
    public bool UserCalibrated { get; set; }
    public bool UserInPlayArea { get; set; }
    public GenericPoseData Pose { get; private set; }

    /// <summary>
    /// Replaced each frame by the decoder's dictionary, keyed by user id.
    /// </summary>
    public Dictionary<int, GenericPoseData> poses;
    /// <summary>
    /// A key into poses; 0 means no user, because only keys above 0 are read.
    /// </summary>
    public int primaryUser;

    public float legRatio = 1.5f;
    public float kneeRatio = 0.8f;

    public bool sitting = false;

    public float length = 2.5f;
    public float lengthToKnee = 1.8f;

    /// <summary>
    /// Default leg lengths, overwritten by CalibrationGesture and Recalibrate.
    /// </summary>
    public float upperLegLength = 0.8f;
    public float lowerLegLength = 1.0f;

    public float upperArmLength = 0.8f;
    public float forearmLength = 0.8f;

    /// <summary>
    /// Starting values for the running maxima in UpdateCalibration.
    /// </summary>
    public float armLowerLength = 0.1f;
    public float armUpperLength = 0.1f;
    public float armLength = 0.1f;

    public Dictionary<string, List<float>> calibrationValues;

    public bool keyboardEnabled = false;
    
    public int numPoses;
    
    // Update is called once per frame
    void Update()
    {
        if (decoder == null)
        {
            return;
        }

        poses = decoder.GetAllGenericPoses();

        UserDetected = false;

        // Keyboard mode replaces the decoder's entries with this manager's own Pose, marked
        // complete under key 1, so it counts as a detected user.
        if (this.keyboardEnabled)
        {
            Pose.Finish();
            poses.Clear();
            poses.Add(1, Pose);
        }
        
        foreach (var entry in poses)
        {
            if (entry.Value.complete)
            {
                UserDetected = true;
            }
        }

        // The primary user is kept while present; otherwise the smallest key is chosen, so keys
        // {3, 5} give 3 and no poses give 0.
        if (!poses.ContainsKey(this.primaryUser))
        {
            if (poses.Count > 0)
            {
                this.primaryUser = poses.Keys.Min();
            }
            else
            {
                this.primaryUser = 0;
            }
        }

        GenericPoseData poseData = new GenericPoseData();

        // A key of 0 or below keeps the fresh default pose, which is incomplete.
        if (this.primaryUser > 0)
        {
            poseData = poses[this.primaryUser];
        }

        // Pose is therefore either a complete pose or the default figure.
        if (poseData.complete)
        {
            Pose = poseData;
        }
        else
        {
            Pose = new GenericPoseData();
        }

        if (!UserDetected)
        {
            UserInPlayArea = false;
        }
        
        // Logs only while a user is detected, and lastLogTime advances only when a log is written.
        if (Time.time > lastLogTime + (1f/this.logRate))
        {
            if (this.UserDetected)
            {
                Logger.instance?.LogPose(this.Pose);
                lastLogTime = Time.time;
            }
        }

        this.numPoses = poses.Count;

        // Everything above runs whether or not a debug text is assigned.
        if (!debugText)
        {
            return;
        }
        debugText.text = "Users " + poses.Count.ToString() + System.Environment.NewLine;
        debugText.text += "Primary user " + this.primaryUser.ToString() + System.Environment.NewLine;
        debugText.text += "Upper leg length " + this.upperLegLength.ToString() + System.Environment.NewLine;
        debugText.text += "Lower leg length " + this.lowerLegLength.ToString() + System.Environment.NewLine;
    }

    /// <summary>
    /// Measures the legs from the current frame only, using the same formula as CalibrationGesture.
    /// With hips at 0, knees at -0.5 and feet at -1, both lengths come out as 0.45.
    /// </summary>
    public void Recalibrate()
    {
        float hipCenterY = this.Pose.GetHipAveragePosition().y;
        float footY = this.Pose.joints[(int)Joints.LeftFoot].position.y;
        float heelY = this.Pose.joints[(int)Joints.RightFoot].position.y;
        float heelMin = Mathf.Min(footY, heelY);
        float kneeCenterY = this.Pose.joints[(int)Joints.LeftKnee].position.y;
        float kneeY = this.Pose.joints[(int)Joints.RightKnee].position.y;
        float kneeMin = Mathf.Min(kneeCenterY, kneeY);
        this.upperLegLength = (hipCenterY - kneeMin) * 0.9f;
        this.lowerLegLength = (kneeMin - heelMin) * 0.9f;

        UserCalibrated = true;
    }

    /// <summary>
    /// Compares the unscaled current upper-leg length with the stored 90%-scaled one. For the
    /// default figure, 0.5 against 0.45 differs by 0.05, which is under the 0.2 threshold.
    /// </summary>
    public bool IsRecalibrationRequired()
    {
        float hipCenterY = this.Pose.GetHipAveragePosition().y;
        float kneeCenterY = this.Pose.joints[(int)Joints.LeftKnee].position.y;
        float kneeY = this.Pose.joints[(int)Joints.RightKnee].position.y;
        float kneeMin = Mathf.Min(kneeCenterY, kneeY);
        float upperLengthRecalibrated = hipCenterY - kneeMin;

        return (Mathf.Abs(upperLengthRecalibrated - this.upperLegLength) > 0.2f);
    }

    /// <summary>
    /// Arm lengths are running maxima over both sides and never decrease. For the default figure
    /// the upper arm is about 0.52, the forearm about 0.51 and the reach about 1.03.
    /// </summary>
    public void UpdateCalibration()
    {
        Vector3 shoulderLeft    = this.Pose.joints[(int)Joints.LeftElbow]   - this.Pose.joints[(int)Joints.LeftShoulder];
        Vector3 shoulderRight   = this.Pose.joints[(int)Joints.RightElbow]  - this.Pose.joints[(int)Joints.RightShoulder];
        Vector3 lowerLeft       = this.Pose.joints[(int)Joints.LeftHand]    - this.Pose.joints[(int)Joints.LeftElbow];
        Vector3 lowerRight      = this.Pose.joints[(int)Joints.RightHand]   - this.Pose.joints[(int)Joints.RightElbow];

        Vector3 armReachLeft    = this.Pose.joints[(int)Joints.LeftHand]    - this.Pose.joints[(int)Joints.LeftShoulder];
        Vector3 armReachRight   = this.Pose.joints[(int)Joints.RightHand]   - this.Pose.joints[(int)Joints.RightShoulder];

        this.armUpperLength = Mathf.Max(this.armUpperLength, Mathf.Max(shoulderLeft.magnitude, shoulderRight.magnitude));
        this.armLowerLength = Mathf.Max(this.armLowerLength, Mathf.Max(lowerLeft.magnitude, lowerRight.magnitude));
        this.armLength = Mathf.Max(this.armLength, Mathf.Max(armReachLeft.magnitude, armReachRight.magnitude));
    }
}
