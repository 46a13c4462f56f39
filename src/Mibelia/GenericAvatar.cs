using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Behaviour that controls the generic avatar model, and animates it according to the raw motion tracking data.
    /// </summary>
    public class GenericAvatar : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// Track feet positions. Turn this off if your model doesn't have feet (like you use Kinect's avatar as altspace toolset does).
        /// </summary>
        [Tooltip("Track feet positions. Turn this off if your model doesn't have feet (like you use Kinect's avatar as altspace toolset does).")]
        public bool trackFeet = true;

        /// <summary>
        /// Keep the model grounded.
        /// </summary>
        [Tooltip("Keep the model grounded.")]
        public bool keepGrounded = false;

        /// <summary>
        /// Use inverse kinematics on selected joints.
        /// </summary>
        [Tooltip("Use inverse kinematics on selected joints.")]
        public bool useIK = true;

        /// <summary>
        /// Laptop mode will make the character mirror the user's motions, but it sacrifices some of the hip and knee coordination.
        /// </summary>
        [Tooltip("Laptop mode will make the character mirror the user's motions, but it sacrifices some of the hip and knee coordination.")]
        private bool laptopMode = false;

        /// <summary>
        /// Use the IK on the legs.
        /// </summary>
        [Tooltip("Use the IK on the legs.")]
        private bool useLegIK = false;

        /// <summary>
        /// The prefab used on the IK visualizer.
        /// </summary>
        [Tooltip("The prefab used on the IK visualizer.")]
        public GameObject IKVisualizerPrefab;

        /// <summary>
        /// The multiplier for the lower arm length when solving IK targets.
        /// </summary>
        [Tooltip("The multiplier for the lower arm length when solving IK targets.")]
        public float ikLowerArmLengthMultiplier = 1;

        /// <summary>
        /// The multiplier for the upper arm length when solving IK targets.
        /// </summary>
        [Tooltip("The multiplier for the upper arm length when solving IK targets.")]
        public float ikUpperArmLengthMultiplier = 1;

        /// <summary>
        /// The rotation weight of the IK analyzer.
        /// </summary>
        [Tooltip("The rotation weight of the IK analyzer.")]
        public float ikRotationWeight = 0;

        /// <summary>
        /// The hand position weight of the IK analyzer.
        /// </summary>
        [Tooltip("The hand position weight of the IK analyzer.")]
        public float ikHandWeight = 1.0f;

        /// <summary>
        /// The elbow position weight of the IK analyzer.
        /// </summary>
        [Tooltip("The elbow position weight of the IK analyzer.")]
        public float ikElbowWeight = 1.0f;


        /// <summary>
        /// Reference to the starting pose detector, setting the reference orientation of the avatar.
        /// </summary>
        private PoseNetPoseDecoder poseNet;

        /// <summary>
        /// Pose manager
        /// </summary>
        private GenericPoseManager poseManager;

        /// <summary>
        /// Animator mounted to the avatar.
        /// </summary>
        private Animator animator;

        /// <summary>
        /// All joint positions.
        /// </summary>
        private Dictionary<string, Vector3> positions;

        /// <summary>
        /// Kinect bone orientations.
        /// </summary>
        private Quaternion[] jointRotations;

        /// <summary>
        /// Generic avatar joints without actual function. Works as a dummy reference system.
        /// </summary>
        private GameObject pose;

        /// <summary>
        /// All the fake joints.
        /// </summary>
        private Dictionary<string, Transform> dummyJoints;

        /// <summary>
        /// Real avatar joints, like avatar hip, foot knee, shoulder etc.
        /// </summary>
        private Dictionary<string, Transform> realJoints;

        /// <summary>
        /// Model default rotations.
        /// </summary>
        private Dictionary<HumanBodyBones, Quaternion> defaultRotations;

        /// <summary>
        /// Leg length, relative to upper body length.
        /// </summary>
        private float legLength = 0;

        /// <summary>
        /// Arm length relative to Neck-to-Spine middle length.
        /// </summary>
        private float armLength = 0;

        /// <summary>
        /// Forearm length relative to the entire arm.
        /// </summary>
        private float forearmLength = 0;

        /// <summary>
        /// Left arm straightness. 1 when hand and elbow are aligned horizontally.
        /// </summary>
        private float leftArmStraightness = 0;

        /// <summary>
        /// Right arm straightness. 1 when hand and elbow are aligned horizontally.
        /// </summary>
        private float rightArmStraightness = 0;

        /// <summary>
        /// Left leg straightness. 1 when feet and knees are aligned horizontally.
        /// </summary>
        private float leftLegStraightness = 0;

        /// <summary>
        /// Right leg straightness. 1 when feet and knees are aligned horizontally.
        /// </summary>
        private float rightLegStraightness = 0;

        /// <summary>
        /// The default hip position.
        /// </summary>
        private Vector3 defaultHipPos;

        /// <summary>
        /// The default avatar height.
        /// </summary>
        private float defaultHeight = 0;

        /// <summary>
        /// The start time of the calibration.
        /// </summary>
        private float calibrationStartTime;

        /// <summary>
        /// The calibration duration.
        /// </summary>
        private float calibrationDuration = 3;

        /// <summary>
        /// The tracking.
        /// </summary>
        private bool tracking = false;

        /// <summary>
        /// The blend weight.
        /// </summary>
        private float blendWeight;

        /// <summary>
        /// Time for the transition between idle and the moving avatar.
        /// </summary>
        private float blendTime = 1;

        /// <summary>
        /// Whether we're using raw 3D depth data.
        /// </summary>
        private bool usingDepth = false;

        // IK
        /// <summary>
        /// The left wrist ik position.
        /// </summary>
        private Vector3 leftWristIKPos;

        /// <summary>
        /// The right wrist ik position.
        /// </summary>
        private Vector3 rightWristIKPos;

        /// <summary>
        /// The left elbow ik position.
        /// </summary>
        private Vector3 leftElbowIKPos;

        /// <summary>
        /// The right elbow ik position.
        /// </summary>
        private Vector3 rightElbowIKPos;

        /// <summary>
        /// The left foot ik position.
        /// </summary>
        private Vector3 leftFootIKPos;

        /// <summary>
        /// The right foot ik position.
        /// </summary>
        private Vector3 rightFootIKPos;

        /// <summary>
        /// The left knee ik position.
        /// </summary>
        private Vector3 leftKneeIKPos;

        /// <summary>
        /// The right knee ik position.
        /// </summary>
        private Vector3 rightKneeIKPos;

        /// <summary>
        /// The left wrist ik visualizer.
        /// </summary>
        private GameObject leftWristIKVis;

        /// <summary>
        /// The right wrist ik visualizer.
        /// </summary>
        private GameObject rightWristIKVis;

        /// <summary>
        /// The left elbow ik visualizer.
        /// </summary>
        private GameObject leftElbowIKVis;

        /// <summary>
        /// The right elbow ik visualizer.
        /// </summary>
        private GameObject rightElbowIKVis;

        /// <summary>
        /// The left foot ik visualizer.
        /// </summary>
        private GameObject leftFootIKVis;

        /// <summary>
        /// The right foot ik visualizer.
        /// </summary>
        private GameObject rightFootIKVis;

        /// <summary>
        /// The left knee ik visualizer.
        /// </summary>
        private GameObject leftKneeIKVis;

        /// <summary>
        /// The right knee ik visualizer.
        /// </summary>
        private GameObject rightKneeIKVis;

        /// <summary>
        /// Translation between joint id and name.
        /// </summary>
        private string[] jointIdToName;

        /// <summary>
        /// Translation between joint id and bone.
        /// </summary>
        private HumanBodyBones[] jointIdToBone;

        /// <summary>
        /// Translation between joint name and bone.
        /// </summary>
        private Dictionary<string, HumanBodyBones> jointNameToBone;

        /// <summary>
        /// Lower body joint names
        /// </summary>
        private List<string> lowerBodyJoints;

        /// <summary>
        /// Lower body bones
        /// </summary>
        private List<HumanBodyBones> lowerBodyBones;

        /// <summary>
        /// IK joints
        /// </summary>
        private List<string> ikJoints;

        /// <summary>
        /// IK bones
        /// </summary>
        private List<HumanBodyBones> ikBones;

        /// <summary>
        /// On awake we perform some necessary initializations.
        /// </summary>
        void Awake()
        {
            // Get the starting pose detector (not PoseDecoder!)
            poseNet = UnityEngine.Object.FindObjectOfType<PoseNetPoseDecoder>();
            animator = GetComponent<Animator>();

            // The Kinect joints we use to program the avatar
            realJoints = new Dictionary<string, Transform>();
            // Keys use tracking joint names, while values are avatar bones. Shoulder keys map to
            // upper arms, hip keys to upper legs and ankle keys to feet. A value may be null when
            // the rig lacks that bone, and ApplyPose skips those.
            realJoints.Add("SpineBase", animator.GetBoneTransform(HumanBodyBones.Hips));
            realJoints.Add("SpineMid", animator.GetBoneTransform(HumanBodyBones.Spine));
            realJoints.Add("Neck", animator.GetBoneTransform(HumanBodyBones.Neck));
            realJoints.Add("LeftShoulder", animator.GetBoneTransform(HumanBodyBones.LeftUpperArm));
            realJoints.Add("RightShoulder", animator.GetBoneTransform(HumanBodyBones.RightUpperArm));
            realJoints.Add("LeftHip", animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg));
            realJoints.Add("RightHip", animator.GetBoneTransform(HumanBodyBones.RightUpperLeg));
            realJoints.Add("LeftElbow", animator.GetBoneTransform(HumanBodyBones.LeftLowerArm));
            realJoints.Add("RightElbow", animator.GetBoneTransform(HumanBodyBones.RightLowerArm));
            realJoints.Add("LeftWrist", animator.GetBoneTransform(HumanBodyBones.LeftHand));
            realJoints.Add("RightWrist", animator.GetBoneTransform(HumanBodyBones.RightHand));
            realJoints.Add("LeftKnee", animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg));
            realJoints.Add("RightKnee", animator.GetBoneTransform(HumanBodyBones.RightLowerLeg));
            realJoints.Add("LeftAnkle", animator.GetBoneTransform(HumanBodyBones.LeftFoot));
            realJoints.Add("RightAnkle", animator.GetBoneTransform(HumanBodyBones.RightFoot));

            jointNameToBone = new Dictionary<string, HumanBodyBones>
            {
                { "SpineBase", HumanBodyBones.Hips }, { "SpineMid", HumanBodyBones.Spine }, { "Neck", HumanBodyBones.Neck },
                { "LeftShoulder", HumanBodyBones.LeftUpperArm }, { "RightShoulder", HumanBodyBones.RightUpperArm },
                { "LeftHip", HumanBodyBones.LeftUpperLeg }, { "RightHip", HumanBodyBones.RightUpperLeg },
                { "LeftElbow", HumanBodyBones.LeftLowerArm }, { "RightElbow", HumanBodyBones.RightLowerArm },
                { "LeftWrist", HumanBodyBones.LeftHand }, { "RightWrist", HumanBodyBones.RightHand },
                { "LeftKnee", HumanBodyBones.LeftLowerLeg }, { "RightKnee", HumanBodyBones.RightLowerLeg },
                { "LeftAnkle", HumanBodyBones.LeftFoot }, { "RightAnkle", HumanBodyBones.RightFoot },
            };

            // The legs, left to the animator unless the feet are tracked, and the arms, which 2D
            // IK drives, by joint name and by bone.
            lowerBodyJoints = new List<string> { "LeftHip", "RightHip", "LeftKnee", "RightKnee", "LeftAnkle", "RightAnkle" };
            lowerBodyBones = new List<HumanBodyBones> { HumanBodyBones.LeftUpperLeg, HumanBodyBones.RightUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot };
            ikJoints = new List<string> { "LeftShoulder", "RightShoulder", "LeftElbow", "RightElbow", "LeftWrist", "RightWrist" };
            ikBones = new List<HumanBodyBones> { HumanBodyBones.LeftUpperArm, HumanBodyBones.RightUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.RightLowerArm, HumanBodyBones.LeftHand, HumanBodyBones.RightHand };

            // Set avatar into T-Pose
            SetAvatarInTpose();

            // Initialize joint positions and default rotation dictionaries
            positions = new Dictionary<string, Vector3>();
            defaultRotations = new Dictionary<HumanBodyBones, Quaternion>();

            // Reset transform temporarily
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;

            // Save default height and hip position offset
            defaultHipPos = realJoints["SpineBase"].position - transform.position;
            // Ankle height minus hip height, which is negative for an upright model.
            // UpdateVerticalPosition subtracts it again, so the sign must stay as it is.
            defaultHeight = realJoints["LeftAnkle"].position.y - realJoints["SpineBase"].position.y;

            // Save the default model rotation
            foreach (HumanBodyBones humanBodyBone in Enum.GetValues(typeof(HumanBodyBones)))
            {
                // LastBone is a count and not a real bone, so the loop stops there.
                // GetBoneTransform would reject it.
                if (humanBodyBone == HumanBodyBones.LastBone)
                {
                    break;
                }

                Transform t = animator.GetBoneTransform(humanBodyBone);

                // Bones missing from the rig, such as fingers or optional spine bones, return null
                // and are skipped, so defaultRotations holds only bones that exist.
                if (!t)
                    continue;
                // These are world rotations taken with an identity transform. ResetPose and
                // ApplyPose reuse them only while the transform is reset to identity rotation.
                defaultRotations.Add(humanBodyBone, t.rotation);
            }

            // Set the transform values back to normal
            transform.position = position;
            transform.rotation = rotation;
        }

        /// <summary>
        /// Use this for initialization
        /// </summary>
        void Start()
        {
            // We add ourselves to the gesture listeners
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
            }

            // Create the dummy joint gameobjects
            CreatePoseDummy();
        }

        /// <summary>
        /// Create a dummy Kinect skeleton of empty gameobjects.
        /// </summary>
        private void CreatePoseDummy()
        {
            pose = new GameObject("DummyJoints");
            pose.transform.parent = transform;
            pose.transform.localPosition = Vector3.zero;

            GameObject SpineBase = new GameObject("SpineBase");
            GameObject SpineMid = new GameObject("SpineMid");
            GameObject Neck = new GameObject("Neck");
            GameObject lShoulder = new GameObject("LeftShoulder");
            GameObject rShoulder = new GameObject("RightShoulder");
            GameObject lElbow = new GameObject("LeftElbow");
            GameObject rElbow = new GameObject("RightElbow");
            GameObject lWrist = new GameObject("LeftWrist");
            GameObject rWrist = new GameObject("RightWrist");
            GameObject lHip = new GameObject("LeftHip");
            GameObject rHip = new GameObject("RightHip");
            GameObject lKnee = new GameObject("LeftKnee");
            GameObject rKnee = new GameObject("RightKnee");

            SpineBase.transform.parent = pose.transform;
            SpineMid.transform.parent = pose.transform;
            Neck.transform.parent = pose.transform;
            lShoulder.transform.parent = pose.transform;
            rShoulder.transform.parent = pose.transform;
            lElbow.transform.parent = pose.transform;
            rElbow.transform.parent = pose.transform;
            lWrist.transform.parent = pose.transform;
            rWrist.transform.parent = pose.transform;
            lHip.transform.parent = pose.transform;
            rHip.transform.parent = pose.transform;
            lKnee.transform.parent = pose.transform;
            rKnee.transform.parent = pose.transform;
            
            // Dictionary with all the joint transforms
            dummyJoints = new Dictionary<string, Transform>();
            foreach (Transform t in pose.transform)
                dummyJoints.Add(t.name, t);

            if (IKVisualizerPrefab)
            {
                leftWristIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                leftWristIKVis.name = "LeftWristIKVis";
                rightWristIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                rightWristIKVis.name = "RightWristIKVis";
                leftElbowIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                leftElbowIKVis.name = "LeftElbowIKVis";
                rightElbowIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                rightElbowIKVis.name = "RightElbowIKVis";
                leftFootIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                leftFootIKVis.name = "LeftFootIKVis";
                rightFootIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                rightFootIKVis.name = "RightFootIKVis";
                leftKneeIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                leftKneeIKVis.name = "LeftKneeIKVis";
                rightKneeIKVis = Instantiate(IKVisualizerPrefab, pose.transform);
                rightKneeIKVis.name = "RightKneeIKVis";
            }
        }

        /// <summary>
        /// Start tracking on enable.
        /// </summary>
        void OnEnable()
        {
            tracking = true;
            blendWeight = 0;
        }

        /// <summary>
        /// The avatar update.
        /// </summary>
        void LateUpdate()
        {
            // IK goals only apply while the Animator runs, so it is switched on each frame when IK
            // is used.
            if (useIK)
            {
                animator.enabled = true;
            }

            // Get the pose manager
            poseManager = GenericPoseManager.instance;

            // Handle weight blending for seamless animation from idle to model
            if (blendWeight < 1f)
            {
                // Ramps from 0 to 1 over blendTime seconds. With blendTime 1 and 60 fps, each
                // frame adds about 0.0167. ApplyPose lerps bones by this weight, and ResetPose
                // does nothing until it reaches 1.
                blendWeight = Mathf.Min(blendWeight + Time.deltaTime / blendTime, 1f);
            }
            if (!useIK)
            {
                // Set all joint rotations to default
                ResetPose();
            }

            // Analyze pose tracking results
            if (poseManager.UserDetected && Time.timeScale > 0)
            {
                FetchPose();
            }

            // If no pose data was accessed, return
            if (positions == null || positions.Count == 0)
            {
                return;
            }

            // Backup transform and reset it temporarily
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            // The rotation is cleared so that the world-space rotations written to bones match the
            // defaults saved under identity rotation. Position is reassigned unchanged.
            transform.rotation = Quaternion.identity;
            transform.position = position;
            
            // Update poses with either 3D or 2D and apply the pose
            if (positions["SpineShoulder"].z != 0)
            {
                UpdatePose3D();
            }
            else
            {
                UpdatePose2D();
            }
            // Runs after the dummy joints are updated and while the transform is still reset.
            // Grounding runs after the transform is restored, because it works in world space.
            ApplyPose();

            // Reset transform back to original
            transform.position = position;
            transform.rotation = rotation;

            if (keepGrounded)
            {
                UpdateVerticalPosition();
            }
        }

        /// <summary>
        /// Update the IK and all of the IK visualizers.
        /// </summary>
        void OnAnimatorIK()
        {
            // Anything to do
            if (animator == null)
                return;
            // Arm IK is driven only from 2D data. Once UpdatePose3D has set usingDepth, the
            // rotation path handles the arms instead.
            if (!useIK || usingDepth)
                return;
            if (pose == null || positions == null || positions.Count == 0)
                return;

            // Input scaling factor
            float iSF = 1;

            // Avatar limb lengths, measured on the left side and used for both sides
            float lUALength = Vector3.Distance(animator.GetBoneTransform(HumanBodyBones.LeftLowerArm).position, animator.GetBoneTransform(HumanBodyBones.LeftUpperArm).position) * iSF;
            float lLALength = Vector3.Distance(animator.GetBoneTransform(HumanBodyBones.LeftHand).position, animator.GetBoneTransform(HumanBodyBones.LeftLowerArm).position) * iSF;
            float lULLength = Vector3.Distance(animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg).position, animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg).position) * iSF;
            float lLLLength = Vector3.Distance(animator.GetBoneTransform(HumanBodyBones.LeftFoot).position, animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg).position) * iSF;

            // IK target positions (relative to the avatar)
            Vector3 lElbowIKLoc = CalculateIKPosition(positions["LeftElbow"] - positions["LeftShoulder"], 0.4f, lUALength, ikUpperArmLengthMultiplier);
            Vector3 lHandIKLoc = CalculateIKPosition(positions["LeftHand"] - positions["LeftElbow"], 0.4f, lLALength, ikLowerArmLengthMultiplier);
            Vector3 lKneeIKLoc = CalculateIKPosition(positions["LeftKnee"] - positions["LeftHip"], 0.8f, lULLength, 0.9f);
            Vector3 lFootIKLoc = CalculateIKPosition(positions["LeftFoot"] - positions["LeftKnee"], 0.8f, lLLLength, 0.9f);

            Vector3 rElbowIKLoc = CalculateIKPosition(positions["RightElbow"] - positions["RightShoulder"], 0.4f, lUALength, ikUpperArmLengthMultiplier);
            Vector3 rHandIKLoc = CalculateIKPosition(positions["RightHand"] - positions["RightElbow"], 0.4f, lLALength, ikLowerArmLengthMultiplier);
            Vector3 rKneeIKLoc = CalculateIKPosition(positions["RightKnee"] - positions["RightHip"], 0.8f, lULLength, 0.9f);
            Vector3 rFootIKLoc = CalculateIKPosition(positions["RightFoot"] - positions["RightKnee"], 0.8f, lLLLength, 0.9f);
            // Foot offsets get their depth flipped so the lower leg points back while the thigh
            // points forward, which bends the knee the usual way.
            lFootIKLoc.z = -lFootIKLoc.z;
            rFootIKLoc.z = -rFootIKLoc.z;

            // IK positions in world space
            leftWristIKPos = Quaternion.Inverse(transform.rotation) * (Vector3.Lerp(animator.GetBoneTransform(HumanBodyBones.LeftHand).position, animator.GetBoneTransform(HumanBodyBones.LeftUpperArm).position, 1) - transform.position) + lElbowIKLoc + lHandIKLoc;
            leftElbowIKPos = Quaternion.Inverse(transform.rotation) * (Vector3.Lerp(animator.GetBoneTransform(HumanBodyBones.LeftHand).position, animator.GetBoneTransform(HumanBodyBones.LeftUpperArm).position, 1) - transform.position) + lElbowIKLoc;
            rightWristIKPos = Quaternion.Inverse(transform.rotation) * (Vector3.Lerp(animator.GetBoneTransform(HumanBodyBones.RightHand).position, animator.GetBoneTransform(HumanBodyBones.RightUpperArm).position, 1) - transform.position) + rElbowIKLoc + rHandIKLoc;
            rightElbowIKPos = Quaternion.Inverse(transform.rotation) * (Vector3.Lerp(animator.GetBoneTransform(HumanBodyBones.RightHand).position, animator.GetBoneTransform(HumanBodyBones.RightUpperArm).position, 1) - transform.position) + rElbowIKLoc;
            leftFootIKPos = Quaternion.Inverse(transform.rotation) * (animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg).position - transform.position) + lKneeIKLoc + lFootIKLoc;
            leftKneeIKPos = Quaternion.Inverse(transform.rotation) * (animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg).position - transform.position) + lKneeIKLoc;
            rightFootIKPos = Quaternion.Inverse(transform.rotation) * (animator.GetBoneTransform(HumanBodyBones.RightUpperLeg).position - transform.position) + rKneeIKLoc + rFootIKLoc;
            rightKneeIKPos = Quaternion.Inverse(transform.rotation) * (animator.GetBoneTransform(HumanBodyBones.RightUpperLeg).position - transform.position) + rKneeIKLoc;

            // Set the IK weights
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, ikHandWeight);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, ikRotationWeight);
            animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, ikElbowWeight);
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, ikHandWeight);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, ikRotationWeight);
            animator.SetIKHintPositionWeight(AvatarIKHint.RightElbow, ikElbowWeight);

            // Set IK joints!
            animator.SetIKPosition(AvatarIKGoal.LeftHand, transform.position + (transform.rotation * leftWristIKPos));
            // The hand looks along the forearm direction, with world left as up. Its effect
            // depends on ikRotationWeight, which defaults to 0.
            animator.SetIKRotation(AvatarIKGoal.LeftHand, Quaternion.LookRotation(lHandIKLoc, Vector3.left));
            animator.SetIKHintPosition(AvatarIKHint.LeftElbow, transform.position + (transform.rotation * leftElbowIKPos));
            animator.SetIKPosition(AvatarIKGoal.RightHand, transform.position + (transform.rotation * rightWristIKPos));
            animator.SetIKRotation(AvatarIKGoal.RightHand, Quaternion.LookRotation(rHandIKLoc, Vector3.left));
            animator.SetIKHintPosition(AvatarIKHint.RightElbow, transform.position + (transform.rotation * rightElbowIKPos));
            // Leg goals are set only here. When leg IK is off, the foot and knee targets are still
            // computed and shown but never applied.
            if (useLegIK)
            {
                animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
                animator.SetIKHintPositionWeight(AvatarIKHint.LeftKnee, 1);
                animator.SetIKPosition(AvatarIKGoal.LeftFoot, transform.position + (transform.rotation * leftFootIKPos));
                animator.SetIKHintPosition(AvatarIKHint.LeftKnee, transform.position + (transform.rotation * leftKneeIKPos));
                animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
                animator.SetIKHintPositionWeight(AvatarIKHint.RightKnee, 1);
                animator.SetIKPosition(AvatarIKGoal.RightFoot, transform.position + (transform.rotation * rightFootIKPos));
                animator.SetIKHintPosition(AvatarIKHint.RightKnee, transform.position + (transform.rotation * rightKneeIKPos));
            }

            // Update visualizers
            if (IKVisualizerPrefab)
            {
                leftWristIKVis.transform.localPosition = transform.rotation * leftWristIKPos;
                leftElbowIKVis.transform.localPosition = transform.rotation * leftElbowIKPos;
                rightWristIKVis.transform.localPosition = transform.rotation * rightWristIKPos;
                rightElbowIKVis.transform.localPosition = transform.rotation * rightElbowIKPos;
                leftFootIKVis.transform.localPosition = transform.rotation * leftFootIKPos;
                leftKneeIKVis.transform.localPosition = transform.rotation * leftKneeIKPos;
                rightFootIKVis.transform.localPosition = transform.rotation * rightFootIKPos;
                rightKneeIKVis.transform.localPosition = transform.rotation * rightKneeIKPos;
            }
        }

        /// <summary>
        /// Calculates the IK position.
        /// </summary>
        /// <returns>The IK position.</returns>
        /// <param name="poseBone">Pose bone.</param>
        /// <param name="poseBoneLength">Pose bone length.</param>
        /// <param name="avatarBoneLength">Avatar bone length.</param>
        /// <param name="maxStraightness">Max straightness.</param>
        Vector3 CalculateIKPosition(Vector3 poseBone, float poseBoneLength, float avatarBoneLength, float maxStraightness = 1)
        {
            // Convert sensor space joint positions to avatar space
            // Clamp bones at x% of their length
            float straightness = Mathf.Clamp(poseBone.magnitude / poseBoneLength, 0, maxStraightness);

            // Scale the pose bone length with the scaling factor
            Vector3 ikPos = poseBone.normalized * avatarBoneLength * straightness;

            // Give the bone correct depth to mach avatar bone length.
            ikPos.z = Mathf.Sqrt(Mathf.Max(Mathf.Pow(avatarBoneLength, 2) - Mathf.Pow(ikPos.x, 2) - Mathf.Pow(ikPos.y, 2), 0.001f));
            return ikPos;
        }


        /// <summary>
        /// Unregister on destroy.
        /// </summary>
        void OnDestroy()
        {
            // We remove ourselves from the gesture listeners
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        /// <summary>
        /// Resets the pose.
        /// </summary>
        public void ResetPose()
        {
            // Resetting is held off until blending in has finished, so during the blend the bones
            // keep their previous rotations as the lerp start.
            if (blendWeight < 1)
            {
                return;
            }
            Quaternion rotation = transform.rotation;
            transform.rotation = Quaternion.identity;

            // Set all joints back to defaults
            foreach (HumanBodyBones humanBodyBone in Enum.GetValues(typeof(HumanBodyBones)))
            {
                if (humanBodyBone == HumanBodyBones.LastBone)
                {
                    break;
                }
                Transform t = animator.GetBoneTransform(humanBodyBone);

                if (!t)
                    continue;
                // These are the same skips ApplyPose uses: lower body when feet are not tracked,
                // and IK bones while 2D IK drives them.
                if (lowerBodyBones.Contains(humanBodyBone) && !trackFeet)
                    continue;
                if (ikBones.Contains(humanBodyBone) && useIK && !usingDepth)
                    continue;
                // Written as a world rotation while the transform is at identity rotation, to
                // match how the defaults were saved.
                t.rotation = defaultRotations[humanBodyBone];
            }

            transform.rotation = rotation;
        }

        /// <summary>
        /// Fetches the pose.
        /// </summary>
        public void FetchPose()
        {
            // Get pose and positions
            foreach (GenericJointData jd in poseManager.Pose.joints)
            {
                // Entries are updated or added in place, never removed. A joint missing from a
                // later pose keeps its last position.
                if (positions.ContainsKey(jd.name))
                {
                    positions[jd.name] = jd.position.ToVector3();
                }
                else
                {
                    positions.Add(jd.name, jd.position.ToVector3());
                }
            }
            jointRotations = poseManager.Pose.GetJointRotations();
        }

        /// <summary>
        /// Applies the calibrated pose to the avatar.
        /// </summary>
        private void ApplyPose()
        {
            // Iterates over the dummy joints, which are the names CreatePoseDummy made. Only names
            // also in realJoints are driven, so the ankles are never rotated here.
            foreach (KeyValuePair<string, Transform> entry in dummyJoints)
            {
                if (!realJoints.ContainsKey(entry.Key))
                    continue;
                if (realJoints[entry.Key] == null)
                    continue;
                if (lowerBodyJoints.Contains(entry.Key) && !trackFeet)
                    continue;
                if (ikJoints.Contains(entry.Key) && useIK && !usingDepth)
                    continue;

                // PostProcessJoint returns the rotation unchanged. Its effect is rotating the real
                // shoulders for SpineBase.
                entry.Value.rotation = PostProcessJoint(entry.Key, entry.Value.rotation);

                // Find final rotation
                Quaternion startRotation = realJoints[entry.Key].rotation;
                Quaternion targetRotation = startRotation;

                // An identity dummy rotation means no data, so the bone keeps its current rotation
                // instead of snapping to default.
                if (entry.Value.rotation != Quaternion.identity)
                {
                    // The tracked world rotation is applied on top of the T-pose default for this
                    // bone.
                    targetRotation = entry.Value.rotation * defaultRotations[jointNameToBone[entry.Key]];
                }
                
                // Set final rotation
                Quaternion finalRotation = Quaternion.Lerp(startRotation, targetRotation, blendWeight);
                realJoints[entry.Key].rotation = finalRotation;
            }
        }

        /// <summary>
        /// Joint postprocessor to overcome the 2D to 3D rotation conversion limits
        /// </summary>
        /// <returns>The post processed rotation.</returns>
        /// <param name="jointName">Joint name.</param>
        /// <param name="jointRotation">Joint rotation.</param>
        private Quaternion PostProcessJoint(string jointName, Quaternion jointRotation)
        {
            if (jointName == "SpineBase" && useIK)
            {
                // Rotate shoulders along the roll and pitch motion of the spine.
                Vector3 spine = positions["SpineShoulder"] - positions["SpineBase"];
                // Roll is the spine's sideways tilt against up, measured in the x-y plane.
                float roll = Vector2.SignedAngle(spine, transform.up);
                // x is swapped with z so the same 2D angle measures forward tilt, giving the
                // pitch.
                spine.x = spine.z;
                float pitch = Vector2.SignedAngle(spine, transform.up);
                // These rotations go straight onto the real shoulder bones, not the dummies.
                realJoints["LeftShoulder"].Rotate(Vector3.forward, roll, Space.World);
                realJoints["RightShoulder"].Rotate(Vector3.forward, roll, Space.World);
                realJoints["LeftShoulder"].Rotate(Vector3.right, pitch, Space.World);
                realJoints["RightShoulder"].Rotate(Vector3.right, pitch, Space.World);
            }

            return jointRotation;
        }

        /// <summary>
        /// Updates the dummy pose with fresh 3D data.
        /// </summary>
        void UpdatePose3D()
        {
            usingDepth = true;
            // Pose accessing
            for (int i = 0; i < jointRotations.Length; i++)
            {
                if (dummyJoints.ContainsKey(jointIdToName[i]))
                {
                    dummyJoints[jointIdToName[i]].rotation = jointRotations[i];
                }
            }
        }

        /// <summary>
        /// Updates the dummy pose with fresh 2D data.
        /// </summary>
        void UpdatePose2D()
        {
            // Laptop mode makes the character mirror the player's motions
            if (laptopMode)
            {
                return;
            }
            usingDepth = false;

            UpdateSpine();
            UpdateArmForwardness();

            if (!useIK)
            {
                UpdateLeftArm();
                UpdateRightArm();
            }

            // With both IK options on, the legs come from leg IK instead of the rotation-based leg
            // update.
            if (useIK && useLegIK)
            {
                return;
            }

            UpdateLeftLeg();
            UpdateRightLeg();
        }

        /// <summary>
        /// Update avatar's relative length to body height.
        /// </summary>
        void UpdateLegLength()
        {
            Vector3 shoulderMid = poseManager.Pose.GetShoulderAveragePosition();
            Vector3 hipMid = poseManager.Pose.GetHipAveragePosition();

            // Calculate 2-dimensional hip-to-foot distances
            Vector2 vecLeftFoot = (Vector2)(positions["LeftFoot"] - hipMid);
            Vector2 vecRightFoot = (Vector2)(positions["RightFoot"] - hipMid);
            float leftLegLength = vecLeftFoot.magnitude;
            float rightLegLength = vecRightFoot.magnitude;

            // Average leg length
            float bottomLegLength = (leftLegLength + rightLegLength) * 0.5f;
            
            // Compare the leg length to bottom length
            float bodyLength = (shoulderMid - hipMid).magnitude;
            // A zero shoulder-to-hip distance makes this divide by zero.
            legLength = bottomLegLength / bodyLength;
        }

        /// <summary>
        /// Update avatar's relative arm length to body height
        /// </summary>
        void UpdateArmLength()
        {
            Vector3 shoulderMid = poseManager.Pose.GetShoulderAveragePosition();

            // Calculate 2-dimensional Elbow-to-Shoulder distances
            Vector2 vecLeftArm = (Vector2)(positions["LeftElbow"] - positions["leftShoulder"]);
            Vector2 vecRightArm = (Vector2)(positions["RightElbow"] - positions["rightShoulder"]);
            float leftArmLength = vecLeftArm.magnitude;
            float rightArmLength = vecRightArm.magnitude;

            // Average upper arm length
            float armLength = (leftArmLength + rightArmLength) * 0.5f;

            this.armLength = armLength;
        }

        /// <summary>
        /// Update Avatar's relative forearm length.
        /// </summary>
        void UpdateForearmLength()
        {
            // Calculate 2-dimensional Elbow-to-Wrist distances
            Vector2 vecLeftArm = (Vector2)(positions["LeftHand"] - positions["LeftElbow"]);
            Vector2 vecRightArm = (Vector2)(positions["RightHand"] - positions["RightElbow"]);
            float leftForeklLength = vecLeftArm.magnitude;
            float rightForeklLength = vecRightArm.magnitude;

            // Average forearm length
            float forearmLength = (leftForeklLength + rightForeklLength) * 0.5f;

            this.forearmLength = forearmLength;
        }

        /// <summary>
        /// Change rotations of the left arm based on 2-dimensional poses.
        /// </summary>
        void UpdateLeftArm()
        {
            Vector2 vecElbow = (Vector2)(positions["LeftElbow"] - positions["LeftShoulder"]);
            Vector2 vecHand = (Vector2)(positions["LeftHand"] - positions["LeftElbow"]);

            // ArmAngle
            float armAngle = Vector2.SignedAngle(vecHand, -transform.right);
            float shoulderAngle = Vector2.SignedAngle(vecElbow, -transform.right);
            shoulderAngle = Mathf.Clamp(shoulderAngle, -90, 90);
            
            // Acos straightness 1 == X degrees
            float armStraightDeg = 0;
            // Acos of a value in 0..1 gives radians, not degrees.
            if (leftArmStraightness > 0.5f)
                armStraightDeg = Mathf.Acos(leftArmStraightness);
            float armUpDeg = Vector2.SignedAngle(vecHand, -transform.right);
            
            // Amount of elbow raise added relative to arm raise
            float elbowRaise = Mathf.Abs(armAngle) - 90;
            elbowRaise = Mathf.Clamp(elbowRaise, 0, 45);
            dummyJoints["LeftShoulder"].rotation = Quaternion.identity;
            // Sign flips here mirror UpdateRightArm, where the same axes are used with the
            // opposite reference direction.
            dummyJoints["LeftShoulder"].Rotate(transform.right, -armAngle * 0.5f, Space.World);
            dummyJoints["LeftShoulder"].Rotate(transform.forward, -shoulderAngle, Space.World);
            dummyJoints["LeftElbow"].rotation = Quaternion.identity;
            dummyJoints["LeftElbow"].Rotate(transform.up, elbowRaise, Space.World);
            dummyJoints["LeftElbow"].Rotate(transform.forward, -armUpDeg, Space.World);
        }

        /// <summary>
        /// Change rotations of the right arm based on 2-dimensional poses.
        /// </summary>
        void UpdateRightArm()
        {
            Vector2 vecElbow = (Vector2)(positions["RightElbow"] - positions["RightShoulder"]);
            Vector2 vecHand = (Vector2)(positions["RightHand"] - positions["RightElbow"]);

            // ArmAngle
            float armAngle = Vector2.SignedAngle(vecHand, transform.right);
            float shoulderAngle = Vector2.SignedAngle(vecElbow, transform.right);
            shoulderAngle = Mathf.Clamp(shoulderAngle, -90, 90);

            // Acos straightness 1 == X degrees
            float armStraightDeg = 0;
            if (rightArmStraightness > 0.5f)
                armStraightDeg = Mathf.Acos(rightArmStraightness);
            float armUpDeg = Vector2.SignedAngle(vecHand, transform.right);

            // Amount of elbow raise added relative to arm raise
            float elbowRaise = Mathf.Abs(armAngle) - 90;
            elbowRaise = Mathf.Clamp(elbowRaise, 0, 45);
            dummyJoints["RightShoulder"].rotation = Quaternion.identity;
            dummyJoints["RightShoulder"].Rotate(transform.right, armAngle * 0.5f, Space.World);
            dummyJoints["RightShoulder"].Rotate(transform.forward, -shoulderAngle, Space.World);
            dummyJoints["RightElbow"].rotation = Quaternion.identity;
            dummyJoints["RightElbow"].Rotate(transform.up, -elbowRaise, Space.World);
            dummyJoints["RightElbow"].Rotate(transform.forward, -armUpDeg, Space.World);
        }

        /// <summary>
        /// Update arms' forwardness.
        /// </summary>
        void UpdateArmForwardness()
        {
            Vector2 vecLeftArm = (Vector2)(positions["LeftElbow"] - positions["LeftShoulder"]);
            Vector2 vecRightArm = (Vector2)(positions["RightElbow"] - positions["RightShoulder"]);
            // Straightness is the 2D upper arm length over armLength, capped at 1. A zero
            // armLength gives infinity, which the cap turns into 1.
            leftArmStraightness = Mathf.Min(vecLeftArm.magnitude / armLength, 1);
            Mathf.Acos(leftArmStraightness);
            rightArmStraightness = Mathf.Min(vecRightArm.magnitude / armLength, 1);
            Mathf.Acos(rightArmStraightness);
        }

        /// <summary>
        /// Change rotations of the spine based on 2-dimensional poses.
        /// </summary>
        void UpdateSpine()
        {
            float lean = 0;
            float side = 0;
            float fwd = 0;

            if (laptopMode)
            {
                // In laptop mode the avatar follows your motions closely, except the ankle
                Vector3 userPos = poseNet.GetUserPosition();
                if (userPos.x < -0.4f)
                {
                    side = 15;
                }
                if (userPos.x > 0.4f)
                {
                    side = -15;
                }
                if (userPos.y > 0.2f)
                {
                    fwd = 10;
                }
            } else
            {
                // Lean is the tilt of the hip line against right, and side is the tilt of the
                // torso against up. Both are in degrees.
                lean = -Vector2.SignedAngle(positions["RightHip"] - positions["LeftHip"], transform.right);
                side = -Vector2.SignedAngle(positions["SpineShoulder"] - positions["SpineBase"], transform.up);

                // Z target depends on the highest hip
                float zLeftKnee = (positions["LeftHip"].y - positions["LeftKnee"].y) / GenericPoseManager.instance.upperLegLength;
                float zRightKnee = (positions["RightHip"].y - positions["RightKnee"].y) / GenericPoseManager.instance.upperLegLength;
                float zTarget = Mathf.Max(zLeftKnee, zRightKnee);
                fwd = Mathf.Rad2Deg * Mathf.Acos(Mathf.Clamp01(zTarget)) * 0.2f;
            }
            
            // Apply lean, forward and side angles
            dummyJoints["SpineBase"].rotation = Quaternion.identity;
            dummyJoints["SpineBase"].Rotate(transform.forward, lean, Space.World);
            dummyJoints["SpineMid"].rotation = Quaternion.identity;
            dummyJoints["SpineMid"].Rotate(transform.right, fwd, Space.World);
            dummyJoints["SpineMid"].Rotate(transform.forward, side, Space.World);
            // The neck copies the mid-spine world rotation, so the head stays level with the upper
            // spine.
            dummyJoints["Neck"].rotation = dummyJoints["SpineMid"].rotation;
        }

        /// <summary>
        /// Update the left leg.
        /// </summary>
        void UpdateLeftLeg()
        {
            float lean = 0;
            float twist = 0;
            float zRotTilt = 0;

            if (laptopMode)
            {
                if (poseNet.GetUserPosition().y > 0.2f)
                {
                    lean = 90;
                    zRotTilt = 10;
                }
            }
            else
            {
                Vector3 shoulderMidPos = positions["SpineShoulder"] - positions["SpineBase"];
                float torsoLength = shoulderMidPos.magnitude;

                float leftLeg = (positions["LeftHip"] - positions["LeftKnee"]).magnitude;
                float rightLeg = (positions["RightHip"] - positions["RightKnee"]).magnitude;
                float kneeDist = (leftLeg + rightLeg) * 0.5f;
                // A shorter visible thigh is read as a thigh pointing toward the camera. Example:
                // a ratio of 0.5 gives acos 60° × 1.2 = 72° of hip lean. Both legs share the
                // averaged value.
                float targetZ = kneeDist / poseManager.upperLegLength;
                lean = Mathf.Rad2Deg * Mathf.Acos(Mathf.Clamp01(targetZ));
                lean *= 1.2f;

                float leftDown = (positions["LeftKnee"] - positions["LeftFoot"]).magnitude;
                float rightDown = (positions["RightKnee"] - positions["RightFoot"]).magnitude;
                float downDist = (leftDown + rightDown) * 0.5f;
                float downZ = downDist / poseManager.lowerLegLength;
                zRotTilt = Mathf.Rad2Deg * Mathf.Acos(Mathf.Clamp01(downZ));
                zRotTilt *= 1.2f;
            }
            
            // Sideways angle of the whole leg from straight down. It is clamped to -10..45 here
            // and mirrored to -45..10 for the right leg, so the legs spread outward more than they
            // cross.
            twist = Vector2.SignedAngle((Vector2)(positions["LeftFoot"] - positions["LeftHip"]), (Vector2)(-transform.up));
            twist = Mathf.Clamp(twist, -10, 45);

            dummyJoints["LeftHip"].rotation = Quaternion.identity;
            dummyJoints["LeftHip"].Rotate(transform.right, -lean, Space.World);
            dummyJoints["LeftHip"].Rotate(transform.forward, -twist, Space.World);

            dummyJoints["LeftKnee"].rotation = Quaternion.identity;
            dummyJoints["LeftKnee"].Rotate(transform.right, zRotTilt, Space.World);
            dummyJoints["LeftKnee"].Rotate(transform.forward, -twist, Space.World);
        }

        /// <summary>
        /// Update the right leg.
        /// </summary>
        void UpdateRightLeg()
        {
            float lean = 0;
            float twist = 0;
            float zRotTilt = 0;
            
            if (laptopMode)
            {
                if (poseNet.GetUserPosition().y > 0.2f)
                {
                    lean = 90;
                    zRotTilt = 10;
                }
            }
            else
            {
                Vector3 shoulderMidPos = positions["SpineShoulder"] - positions["SpineBase"];
                float torsoLength = shoulderMidPos.magnitude;

                float leftLeg = (positions["LeftHip"] - positions["LeftKnee"]).magnitude;
                float rightLeg = (positions["RightHip"] - positions["RightKnee"]).magnitude;
                float kneeDist = (leftLeg + rightLeg) * 0.5f;
                float targetZ = kneeDist / poseManager.upperLegLength;
                lean = Mathf.Rad2Deg * Mathf.Acos(Mathf.Clamp01(targetZ));
                lean *= 1.2f;

                float leftDown = (positions["LeftKnee"] - positions["LeftFoot"]).magnitude;
                float rightDown = (positions["RightKnee"] - positions["RightFoot"]).magnitude;
                float downDist = (leftDown + rightDown) * 0.5f;
                float downZ = downDist / poseManager.lowerLegLength;
                zRotTilt = Mathf.Rad2Deg * Mathf.Acos(Mathf.Clamp01(downZ));
                zRotTilt *= 1.2f;
            }

            twist = Vector2.SignedAngle((Vector2)(positions["RightFoot"] - positions["RightHip"]), (Vector2)(-transform.up));
            twist = Mathf.Clamp(twist, -45, 10);

            dummyJoints["RightHip"].rotation = Quaternion.identity;
            dummyJoints["RightHip"].Rotate(transform.right, -lean, Space.World);
            dummyJoints["RightHip"].Rotate(transform.forward, -twist, Space.World);

            dummyJoints["RightKnee"].rotation = Quaternion.identity;
            dummyJoints["RightKnee"].Rotate(transform.right, zRotTilt, Space.World);
            dummyJoints["RightKnee"].Rotate(transform.forward, -twist, Space.World);
        }

        /// <summary>
        /// Update the vertical position based on joint height
        /// </summary>
        void UpdateVerticalPosition()
        {
            Vector3 hip = realJoints["SpineBase"].position;
            // Overwrites the value read just above, so the hip target comes only from the
            // transform and the saved offset, not from the current pose.
            hip = transform.position + defaultHipPos;

            Vector3 middleAnkle = (realJoints["LeftAnkle"].position + realJoints["RightAnkle"].position) * 0.5f;
            // The lower of the two ankles sets the height, so lifting one foot does not raise the
            // body.
            float lowerAnkleHeight = Mathf.Min(realJoints["LeftAnkle"].position.y, realJoints["RightAnkle"].position.y);
            Vector3 footPos = new Vector3(
                middleAnkle.x - realJoints["SpineBase"].position.x,
                lowerAnkleHeight - realJoints["SpineBase"].position.y - defaultHeight, 
                middleAnkle.z - realJoints["SpineBase"].position.z);

            // Moves the hips so the lowest ankle sits defaultHeight below them, offset from the
            // transform by the hip offset saved in Awake. Example: with defaultHeight -0.9, an
            // ankle at y 0.1 and hips at y 1.0, footPos.y is 0.1 - 1.0 + 0.9 = 0, so the hips land
            // at transform.position + defaultHipPos.
            realJoints["SpineBase"].position = hip - footPos;
        }
        
        void CheckMuscleLimits()
        {

        }

        /// <summary>
        /// Sets the avatar in T-pose before acquiring neutral rotations
        /// </summary>
        protected void SetAvatarInTpose()
        {
            // Set left shoulder and elbow to horizontal
            Vector3 leftWorldLeft =  transform.TransformDirection(Vector3.left);
            Transform joint1 = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            Transform joint2 = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            Transform joint3 = animator.GetBoneTransform(HumanBodyBones.LeftHand);

            if (joint1 != null && joint2 != null)
            {
                Vector3 currentDir = joint2.position - joint1.position;

                // Bones already within 5° of horizontal are left alone, so near-T-pose rigs are
                // not rotated.
                if (Mathf.Abs(Vector3.Angle(currentDir, leftWorldLeft)) >= 5.0f)
                {
                    Quaternion newRot = Quaternion.FromToRotation(currentDir, leftWorldLeft);
                    // The upper arm is rotated before the forearm direction is read, so the
                    // forearm correction works on the already-moved elbow.
                    joint1.rotation = newRot * joint1.rotation;
                }

                if (joint3 != null)
                {
                    Vector3 nextDir = joint3.position - joint2.position;

                    if (Mathf.Abs(Vector3.Angle(nextDir, leftWorldLeft)) >= 5.0f)
                    {
                        Quaternion newRot = Quaternion.FromToRotation(nextDir, leftWorldLeft);
                        joint2.rotation = newRot * joint2.rotation;
                    }
                }
            }

            // Set right shoulder and elbow to horizontal
            Vector3 rightWorldLeft = transform.TransformDirection(Vector3.right);
            Transform joint5 = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
            Transform joint6 = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
            Transform joint7 = animator.GetBoneTransform(HumanBodyBones.RightHand);

            if (joint5 != null && joint6 != null)
            {
                Vector3 currentDir = joint6.position - joint5.position;

                if (Mathf.Abs(Vector3.Angle(currentDir, rightWorldLeft)) >= 5.0f)
                {
                    Quaternion newRot = Quaternion.FromToRotation(currentDir, rightWorldLeft);
                    joint5.rotation = newRot * joint5.rotation;
                }

                if (joint7 != null)
                {
                    Vector3 nextDir = joint7.position - joint6.position;

                    if (Mathf.Abs(Vector3.Angle(nextDir, rightWorldLeft)) >= 5.0f)
                    {
                        Quaternion newRot = Quaternion.FromToRotation(nextDir, rightWorldLeft);
                        joint6.rotation = newRot * joint6.rotation;
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when a new gesture is completed.
        /// </summary>
        /// <param name="gesture">The completed gesture.</param>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            // Make sure the animator is available
            if (!animator)
            {
                // A gesture can arrive before Awake on this object has run, so the animator is
                // fetched when it is still missing.
                animator = GetComponent<Animator>();
            }

            // Do nothing on calibration
            if (gesture.Name == "calibration")
            {
                return;
            }
        }

        /// <summary>
        /// Invoked when a gesture ends.
        /// </summary>
        /// <param name="gesture"></param>
        public void OnGestureEnded(GenericGesture gesture)
        {
            // Do nothing yet
        }
    }
}
