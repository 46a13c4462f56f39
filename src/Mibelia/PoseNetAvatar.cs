/*
 * Poses a humanoid avatar every frame from 2D body keypoints, after the animator has run. Awake
 * forces the rig into a T-pose and stores each bone's world rotation with the root at the origin
 * and unrotated. LateUpdate pulls keypoints from the decoder and unrotates the root. Each Update*
 * method then resets its bone to the stored rotation, adds angles measured from the keypoints (or,
 * for spine bend and legs, from GenericPoseManager joint heights) and blends toward the result by
 * blendWeight. The root is then restored and the hips grounded. Limb lengths are taken again on
 * enable and on a "calibration" gesture, and the arm width angles depend on them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Receives gesture callbacks so a completed "calibration" gesture can store the user's current
    /// limb proportions.
    /// </summary>
    public class PoseNetAvatar : MonoBehaviour, GestureListener
    {
        /// <summary>
        /// When set, LateUpdate moves the hips every frame so the lowest foot keeps the rest-pose
        /// distance below them.
        /// </summary>
        public bool keepGrounded = true;

        //avatar body lengths
        private float legLength = 1.0f;
        /// <summary>
        /// Average upper-arm length in keypoint units; UpdateArmForwardness treats it as full
        /// sideways extension.
        /// </summary>
        private float armLength = 1.0f;
        /// <summary>
        /// Average forearm length in keypoint units, measured with the other lengths.
        /// </summary>
        private float forearmLength = 1.0f;
        /// <summary>
        /// Projected upper-arm length over armLength, capped at 1; acos of it gives how far the arm
        /// turns out of the image plane.
        /// </summary>
        private float leftArmStraightness = 1f;
        private float rightArmStraightness = 1f;
        /// <summary>
        /// Leg straightness values start at 1 and nothing here changes them.
        /// </summary>
        private float leftLegStraightness = 1.0f;
        private float rightLegStraightness = 1.0f;

        /// <summary>
        /// Seconds the calibration pose must be held without a break before Calibrate stores new
        /// lengths.
        /// </summary>
        private float calibrationDuration = 1f;
        /// <summary>
        /// Seconds for blendWeight to climb from 0 to 1 after the component is enabled.
        /// </summary>
        private float blendTime = 0.25f;

        /// <summary>
        /// While true, LateUpdate leaves the legs alone and skips the per-frame ResetPose, so other
        /// code may drive the legs.
        /// </summary>
        public bool walk = false;
        public float walkProgress = 0;
        public WalkState walkState = WalkState.stand;

        /// <summary>
        /// Found with FindObjectOfType in Start and again in FetchPose if it is still unset.
        /// </summary>
        private PoseNetPoseDecoder decoder;
        private Animator animator;
        /// <summary>
        /// Latest keypoints from the decoder, keyed by part name such as "leftShoulder"; null or
        /// empty means no pose this frame.
        /// </summary>
        private Dictionary<string, Vector2> positions;

        /// <summary>
        /// Bone transforms cached in Awake from the Animator's humanoid mapping; a bone the rig
        /// lacks is null.
        /// </summary>
        private Transform avatarLeftShoulder;
        private Transform avatarRightShoulder;
        private Transform avatarLeftElbow;
        private Transform avatarRightElbow;
        private Transform avatarSpine;
        private Transform avatarHip;
        private Transform avatarLeftLegUpper;
        private Transform avatarRightLegUpper;
        private Transform avatarLeftLegLower;
        private Transform avatarRightLegLower;
        private Transform avatarLeftFoot;
        private Transform avatarRightFoot;

        /// <summary>
        /// Keypoints copied in FetchPose, mirrored so that the avatar's left side takes the
        /// keypoint labelled right.
        /// </summary>
        private Vector2 poseLeftShoulder;
        private Vector2 poseRightShoulder;
        private Vector2 poseLeftElbow;
        private Vector2 poseRightElbow;
        private Vector2 poseLeftHand;
        private Vector2 poseRightHand;
        private Vector2 poseLeftHip;
        private Vector2 poseRightHip;
        private Vector2 poseLeftKnee;
        private Vector2 poseRightKnee;
        private Vector2 poseLeftFoot;
        private Vector2 poseRightFoot;

        /// <summary>
        /// World rotations captured in the T-pose with the root unrotated; writing them back only
        /// gives the rest pose while the root rotation is identity. A bone the rig lacks has no
        /// entry, so reading it throws.
        /// </summary>
        private Dictionary<HumanBodyBones, Quaternion> defaultRotations;
        /// <summary>
        /// Hip height above the root in the rest pose, used to place the hips in
        /// UpdateVerticalPosition.
        /// </summary>
        private float defaultHipY;
        /// <summary>
        /// Left foot height minus hip height in the rest pose; it is negative when the foot is
        /// below the hip.
        /// </summary>
        private float defaultHeight;
        private float calibrationStartTime;
        private bool tracking;
        /// <summary>
        /// Blend factor from 0 to 1 passed to every Quaternion.Lerp between a bone's previous
        /// rotation and its new target.
        /// </summary>
        private float blendWeight;

        private void Awake()
        {
            // The Animator must be on the same GameObject and have a humanoid avatar, since every
            // bone lookup goes through it.
            animator = GetComponent<Animator>();

            avatarLeftShoulder = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            avatarRightShoulder = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
            avatarLeftElbow = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            avatarRightElbow = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
            avatarSpine = animator.GetBoneTransform(HumanBodyBones.Spine);
            avatarHip = animator.GetBoneTransform(HumanBodyBones.Hips);
            avatarLeftLegUpper = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            avatarRightLegUpper = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            avatarLeftLegLower = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            avatarRightLegLower = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
            avatarLeftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
            avatarRightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);

            // The arms are straightened into a T before the defaults are captured, so the stored
            // rotations hold sideways arms.
            SetAvatarInTpose();

            defaultRotations = new Dictionary<HumanBodyBones, Quaternion>();
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            // The root is moved to the origin and unrotated, so the hip height and the bone
            // rotations are taken relative to an unrotated root; both are put back at the end.
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            defaultHipY = avatarHip.position.y - transform.position.y;
            defaultHeight = avatarLeftFoot.position.y - avatarHip.position.y;

            // Enum.GetValues lists HumanBodyBones in value order and LastBone comes last, so the
            // loop visits every real bone and stops at that count marker.
            foreach (HumanBodyBones humanoidBone in System.Enum.GetValues(typeof(HumanBodyBones)))
            {
                if (humanoidBone == HumanBodyBones.LastBone)
                    break;

                Transform boneTransform = animator.GetBoneTransform(humanoidBone);
                // Bones the rig does not map return null and get no default entry.
                if (boneTransform)
                    defaultRotations.Add(humanoidBone, boneTransform.rotation);
            }
            transform.position = position;
            transform.rotation = rotation;
        }

        // Start is called before the first frame update
        void Start()
        {
            // The first decoder found in the scene is used; with several decoders, which one is
            // chosen is not defined here.
            decoder = FindObjectOfType<PoseNetPoseDecoder>();

            // Registration is skipped when no GestureManager exists, and OnDestroy removes the
            // listener the same way.
            if (GestureManager.instance)
            {
                GestureManager.instance.RegisterListener(this);
            }
            UpdateLegLength();
        }

        /// <summary>
        /// Re-enabling measures the limbs from the last fetched keypoints and restarts the fade-in
        /// from zero.
        /// </summary>
        private void OnEnable()
        {
            UpdateLegLength();
            UpdateArmLength();
            UpdateForearmLength();
            tracking = true;
            blendWeight = 0f;
        }

        // Update is called once per frame
        void LateUpdate()
        {
            
            // Fade-in: blendWeight grows by deltaTime/blendTime per frame. At 60 fps that is about
            // 0.0167/0.25 ≈ 0.067, so full weight comes after roughly 15 frames.
            if (blendWeight < 1f)
            {
                blendWeight = Mathf.Min(blendWeight + Time.deltaTime / blendTime, 1f);
            }
            else if (!walk)
                ResetPose();

            FetchPose();

            if (positions == null || positions.Count == 0)
                return;

            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            // With the root unrotated, transform.right/up/forward are the world axes and, as
            // Vector2s, (1,0) and (0,1). These are the reference directions the angle measurements
            // use, and they match the conditions under which defaultRotations were recorded.
            transform.rotation = Quaternion.identity;
            transform.position = position;

            // The spine goes first because the other parts follow it, and UpdateArmForwardness has
            // to run before the arm methods because it sets the straightness values they read.
            UpdateSpine();
            UpdateHead();

            UpdateArmForwardness();
            UpdateLeftArm();
            UpdateRightArm();
            UpdateLeftForearm();
            UpdateRightForearm();

            if (!walk)
            {
                UpdateLeftLeg();
                UpdateRightLeg();
            }

            // The root transform comes back before grounding, so UpdateVerticalPosition works in
            // the avatar's real world placement.
            transform.position = position;
            transform.rotation = rotation;

            if (keepGrounded)
                UpdateVerticalPosition();
        }

        private void OnDestroy()
        {
            if (GestureManager.instance)
            {
                GestureManager.instance.RemoveListener(this);
            }
        }

        
        /// <summary>
        /// Writes every stored default rotation back, with the root unrotated so the world-space
        /// defaults land as they were captured. This also resets bones that no Update* method
        /// touches afterwards, such as the hands.
        /// </summary>
        public void ResetPose()
        {
            Quaternion rotation = transform.rotation;
            transform.rotation = Quaternion.identity;
            foreach (HumanBodyBones humanoidBone in System.Enum.GetValues(typeof(HumanBodyBones)))
            {
                if (humanoidBone == HumanBodyBones.LastBone)
                    break;

                Transform boneTransform = animator.GetBoneTransform(humanoidBone);
                if (boneTransform)
                    boneTransform.rotation = defaultRotations[humanoidBone];
            }
            transform.rotation = rotation;
        }

        
        /// <summary>
        /// Every one of the twelve body keys below must be present in a non-empty dictionary, or
        /// the indexer throws KeyNotFoundException. UpdateHead also needs the two eye keys.
        /// </summary>
        public void FetchPose()
        {
            if (!decoder)
                decoder = FindObjectOfType<PoseNetPoseDecoder>();

            positions = decoder.GetProcessedPositions();

            if (positions == null || positions.Count == 0)
                return;

            // Left and right are swapped on purpose: the avatar's left shoulder takes the keypoint
            // labelled rightShoulder, and likewise for every pair, so the avatar mirrors the
            // image.
            poseLeftShoulder = positions["rightShoulder"];
            poseRightShoulder = positions["leftShoulder"];
            poseLeftHip = positions["rightHip"];
            poseRightHip = positions["leftHip"];
            poseLeftElbow = positions["rightElbow"];
            poseRightElbow = positions["leftElbow"];
            poseLeftHand = positions["rightWrist"];
            poseRightHand = positions["leftWrist"];
            poseLeftKnee = positions["rightKnee"];
            poseRightKnee = positions["leftKnee"];
            poseLeftFoot = positions["rightAnkle"];
            poseRightFoot = positions["leftAnkle"];
        }

        /// <summary>
        /// Detects arms held straight out to the sides. Each upper arm must be within 30° of its
        /// horizontal side direction and each forearm within 20° of its upper arm. The lengths are
        /// stored only once the pose has lasted longer than calibrationDuration.
        /// </summary>
        private void Calibrate()
        {
            bool calibrationPose = false;
            float legSideAngle = 30f;
            float armMaxAngle = 20f;

            Vector2 leftUpperArm = poseLeftElbow - poseLeftShoulder;
            Vector2 rightUpperArm = poseRightElbow - poseRightShoulder;
            Vector2 leftForeArm = poseLeftHand - poseLeftElbow;
            Vector2 rightForeArm = poseRightHand - poseRightElbow;

            // transform.right turns into a Vector2 by dropping z, so the test compares image-plane
            // directions with the screen's horizontal.
            if (Vector2.Angle(leftUpperArm, -transform.right) < legSideAngle
                && Vector2.Angle(rightUpperArm, transform.right) < legSideAngle
                && Vector2.Angle(leftForeArm, leftUpperArm) < armMaxAngle
                && Vector2.Angle(rightForeArm, rightUpperArm) < armMaxAngle)
            {
                calibrationPose = true;
            }

            if (calibrationPose)
            {
                if (Time.time > calibrationStartTime + calibrationDuration)
                {
                    UpdateLegLength();
                    UpdateArmLength();
                    UpdateForearmLength();
                    tracking = true;
                }
            }
            else
            {
                // Any frame out of the pose restarts the timer, so the hold must be unbroken.
                calibrationStartTime = Time.time;
            }
        }

        /// <summary>
        /// Leg length is stored relative to the torso so that the user's distance from the camera
        /// cancels out. Example: legs of 0.40 and 0.44 average to 0.42, and with a
        /// shoulder-to-hip-center distance of 0.30, legLength is 1.4.
        /// </summary>
        void UpdateLegLength()
        {
            Vector2 poseLeftLeg = poseLeftFoot - poseLeftHip;
            Vector2 poseRightLeg = poseRightFoot - poseRightHip;

            float poseLeftLegMagnitude = poseLeftLeg.magnitude;
            float poseRightLegMagnitude = poseRightLeg.magnitude;
            float length = (poseLeftLegMagnitude + poseRightLegMagnitude) * 0.5f;

            Vector2 shoulderCenter = (poseLeftShoulder + poseRightShoulder) * 0.5f;
            Vector2 hipCenter = (poseLeftHip + poseRightHip) * 0.5f;
            float torsoHeight = (shoulderCenter - hipCenter).magnitude;

            legLength = length / torsoHeight;
        }

        /// <summary>
        /// Stores the absolute projected length, with no torso division, because
        /// UpdateArmForwardness compares it with later raw keypoint lengths.
        /// </summary>
        void UpdateArmLength()
        {
            Vector2 poseLeftArm = poseLeftElbow - poseLeftShoulder;
            Vector2 poseRightArm = poseRightElbow - poseRightShoulder;

            float poseLeftArmMagnitude = poseLeftArm.magnitude;
            float poseRightArmMagnitude = poseRightArm.magnitude;
            float length = (poseLeftArmMagnitude + poseRightArmMagnitude) * 0.5f;

            armLength = length;
        }

        void UpdateForearmLength()
        {
            Vector2 poseLeftForearm = poseLeftHand - poseLeftElbow;
            Vector2 poseRightForearm = poseRightHand - poseRightElbow;

            float poseLeftForearmMagnitude = poseLeftForearm.magnitude;
            float poseRightForearmMagnitude = poseRightForearm.magnitude;
            float length = (poseLeftForearmMagnitude + poseRightForearmMagnitude) * 0.5f;

            forearmLength = length;
        }

        /// <summary>
        /// Turns the left shoulder so the upper arm follows the keypoint direction, twists it by
        /// half the forearm direction, then turns it toward or away from the camera by the width
        /// angle.
        /// </summary>
        void UpdateLeftArm()
        {
            Vector2 avatarLeftArm = poseLeftElbow - poseLeftShoulder;
            Vector2 avatarLeftArmGlobal = poseLeftHand - poseLeftShoulder;
            Vector2 avatarLeftForearm = poseLeftHand - poseLeftElbow;

            // Angle from the arm to the screen's left direction (-1,0): an arm straight out
            // sideways gives 0, a vertical arm about ±90. The clamp stops the arm from flipping
            // past vertical.
            float upperArmAngle = Vector2.SignedAngle(avatarLeftArm, -transform.right);
            upperArmAngle = Mathf.Clamp(upperArmAngle, -90f, 90f);
            float knuckleAngle = Vector2.SignedAngle(avatarLeftForearm, -transform.right) * 0.5f;
            // Straightness 1 gives acos(1) = 0°; straightness 0.5 gives 60°, so a shortened
            // projection means the arm turns out of the image plane.
            float armWidthAngle = Mathf.Rad2Deg * Mathf.Acos(leftArmStraightness);

            //apply rotation
            Quaternion avatarLeftShoulderRotation = avatarLeftShoulder.rotation;
            avatarLeftShoulder.rotation = defaultRotations[HumanBodyBones.LeftUpperArm];
            // With Space.Self the axis is read in the bone's local frame; because the root is
            // unrotated, transform.right is (1,0,0), so this is the bone's local x axis.
            avatarLeftShoulder.Rotate(transform.right, -knuckleAngle, Space.Self);
            avatarLeftShoulder.Rotate(transform.forward, -upperArmAngle, Space.Self);
            // Only the in-plane rotations are blended. The width rotation after it is applied at
            // full strength every frame.
            avatarLeftShoulder.rotation = Quaternion.Lerp(avatarLeftShoulderRotation, avatarLeftShoulder.rotation, blendWeight);
            avatarLeftShoulder.Rotate(transform.up, armWidthAngle, Space.Self);

        }

        /// <summary>
        /// Mirror of UpdateLeftArm: angles are measured against +right, and the twist and width
        /// signs are flipped.
        /// </summary>
        void UpdateRightArm()
        {
            Vector2 avatarRightArm = poseRightElbow - poseRightShoulder;
            Vector2 avatarRightArmGlobal = poseRightHand - poseRightShoulder;
            Vector2 avatarRightForearm = poseRightHand - poseRightElbow;

            float upperArmAngle = Vector2.SignedAngle(avatarRightArm, transform.right);
            upperArmAngle = Mathf.Clamp(upperArmAngle, -90f, 90f);
            float knuckleAngle = Vector2.SignedAngle(avatarRightForearm, transform.right) * 0.5f;
            float armWidthAngle = Mathf.Rad2Deg * Mathf.Acos(rightArmStraightness);

            //apply rotation
            Quaternion avatarRightShoulderRotation = avatarRightShoulder.rotation;
            avatarRightShoulder.rotation = defaultRotations[HumanBodyBones.RightUpperArm];
            avatarRightShoulder.Rotate(transform.right, knuckleAngle, Space.Self);
            avatarRightShoulder.Rotate(transform.forward, -upperArmAngle, Space.Self);
            avatarRightShoulder.rotation = Quaternion.Lerp(avatarRightShoulderRotation, avatarRightShoulder.rotation, blendWeight);
            avatarRightShoulder.Rotate(transform.up, -armWidthAngle, Space.Self);
        }

        /// <summary>
        /// Estimates how much each upper arm points toward or away from the camera. When that
        /// happens the 2D projection shortens, so the current length over the calibrated armLength,
        /// capped at 1, is stored for the arm methods.
        /// </summary>
        void UpdateArmForwardness()
        {
            Vector2 avatarLeftArm = (poseLeftElbow - poseLeftShoulder);
            Vector2 avatarRightArm = (poseRightElbow - poseRightShoulder);

            leftArmStraightness = Mathf.Min(avatarLeftArm.magnitude / armLength, 1f);
            float armWidthLeftAngle = Mathf.Rad2Deg * Mathf.Acos(leftArmStraightness);

            rightArmStraightness = Mathf.Min(avatarRightArm.magnitude / armLength, 1f);
            float armWidthRightAngle = Mathf.Rad2Deg * Mathf.Acos(rightArmStraightness);
        }

        /// <summary>
        /// Sets the left elbow's world rotation from the rest pose. Because it is assigned
        /// outright, the shoulder's new rotation does not carry into the elbow's result except
        /// through the Lerp start.
        /// </summary>
        void UpdateLeftForearm()
        {
            Vector2 avatarLeftArm = poseLeftElbow - poseLeftShoulder;
            Vector2 avatarLeftArmGlobal = poseLeftHand - poseLeftShoulder;
            Vector2 avatarLeftForearm = poseLeftHand - poseLeftElbow;

            float upperArmAngle = Vector2.SignedAngle(avatarLeftArm, -transform.right);
            float forearmAngle = Vector2.SignedAngle(avatarLeftForearm, -transform.right);
            float forearmAbs = Vector2.SignedAngle(avatarLeftForearm, -transform.right);
            // Twist is how far the forearm points beyond perpendicular to the side direction,
            // limited to 0–45°. Example: 120° gives 30°, 80° gives 0° and 150° gives 45°.
            float forearmTwistAngle = Mathf.Abs(forearmAbs) - 90f;
            forearmTwistAngle = Mathf.Clamp(forearmTwistAngle, 0f, 45f);

            Quaternion avatarLefttElbowRotation = avatarLeftElbow.rotation;
            avatarLeftElbow.rotation = defaultRotations[HumanBodyBones.LeftLowerArm];
            // The forearm angle is used twice, as a roll about local x (with a fixed -90° offset)
            // and as a bend about local z. The order of these Rotate calls changes the result.
            avatarLeftElbow.Rotate(transform.right, -forearmAbs, Space.Self);
            avatarLeftElbow.Rotate(transform.right, -90, Space.Self);
            avatarLeftElbow.Rotate(transform.up, forearmTwistAngle, Space.Self);
            avatarLeftElbow.Rotate(transform.forward, -forearmAngle, Space.Self);
            avatarLeftElbow.rotation = Quaternion.Lerp(avatarLefttElbowRotation, avatarLeftElbow.rotation, blendWeight);
        }

        /// <summary>
        /// Mirror of UpdateLeftForearm with the roll and twist signs flipped.
        /// </summary>
        void UpdateRightForearm()
        {
            Vector2 avatarRightArm = poseRightElbow - poseRightShoulder;
            Vector2 avatarRightArmGlobal = poseRightHand - poseRightShoulder;
            Vector2 avatarRightForearm = poseRightHand - poseRightElbow;

            float upperArmAngle = Vector2.SignedAngle(avatarRightArm, transform.right);
            float forearmAngle = Vector2.SignedAngle(avatarRightForearm, transform.right);
            float forearmAbs = Vector2.SignedAngle(avatarRightForearm, transform.right);
            float forearmTwistAngle = Mathf.Abs(forearmAbs) - 90f;
            forearmTwistAngle = Mathf.Clamp(forearmTwistAngle, 0f, 45f);

            Quaternion avatarRighttElbowRotation = avatarRightElbow.rotation;
            avatarRightElbow.rotation = defaultRotations[HumanBodyBones.RightLowerArm];
            avatarRightElbow.Rotate(transform.right, forearmAbs, Space.Self);
            avatarRightElbow.Rotate(transform.right, -90, Space.Self);
            avatarRightElbow.Rotate(transform.up, -forearmTwistAngle, Space.Self);
            avatarRightElbow.Rotate(transform.forward, -forearmAngle, Space.Self);
            avatarRightElbow.rotation = Quaternion.Lerp(avatarRighttElbowRotation, avatarRightElbow.rotation, blendWeight);
        }

        void UpdateHead()
        {
            //-> Taking a look at the eyes and the spine angle to adapt for leaning
            var leftEye = positions["rightEye"];
            // The eyes are mirrored the same way as the body keypoints in FetchPose.
            var rightEye = positions["leftEye"];
            var delta = (leftEye - rightEye).normalized;
            // 57.29578 is Mathf.Rad2Deg, so this is the eye-line tilt in degrees. Example: a delta
            // of (0.966, 0.259) gives asin 15°, so headAngle is -15°.
            var headAngle = 57.29578f * -Mathf.Asin(delta.y);
            var shoulderCenter = (poseLeftShoulder + poseRightShoulder) * 0.5f;
            var hipCenter = (poseLeftHip + poseRightHip) * 0.5f;
            var spineUp = (shoulderCenter - hipCenter).normalized;
            var spineAngle = -Vector2.SignedAngle(spineUp, transform.up);
            // The head may differ from the torso's side lean by at most 20°. With a spine lean of
            // -5°, the head is held between -25° and 15°.
            headAngle = Mathf.Clamp(headAngle, spineAngle - 20f, spineAngle + 20f);

            // Throws if the rig has no Head bone, since the result is used without a null check.
            var head = animator.GetBoneTransform(HumanBodyBones.Head);
            Quaternion avatarHeadRotation = head.rotation;
            head.rotation = defaultRotations[HumanBodyBones.Head];
            head.Rotate(transform.forward, headAngle, Space.Self);
            head.rotation = Quaternion.Lerp(avatarHeadRotation, head.rotation, blendWeight);
        }

        /// <summary>
        /// Bends the spine forward from 3D joint heights and leans it sideways from the 2D shoulder
        /// and hip centers.
        /// </summary>
        void UpdateSpine()
        {
            Vector2 hipCenter = (poseLeftHip + poseRightHip) * 0.5f;
            // Side lean: a spine direction of (0.1, 0.995) sits about 5.7° right of vertical,
            // which gives spineSideAngle ≈ -5.7°.
            float spineSideAngle = -Vector2.SignedAngle(((poseLeftShoulder + poseRightShoulder) * 0.5f - hipCenter).normalized, transform.up);

            GenericPoseData genericPose = GenericPoseManager.instance.Pose;
            float hipsY = genericPose.GetHipAveragePosition().y;
            float lUpperLegJointsY = genericPose.joints[(int)Joints.LeftKnee].position.y;
            float rUpperLegJointsY = genericPose.joints[(int)Joints.RightKnee].position.y;
            float glutesL = genericPose.joints[(int)Joints.LeftFoot].position.y;
            float glutesR = genericPose.joints[(int)Joints.RightFoot].position.y;
            // Knee drop below the hips as a fraction of thigh length: 1 means a vertical thigh, 0
            // or less means the knee is at or above the hips.
            var dstHipThigh_L = (hipsY - lUpperLegJointsY) / GenericPoseManager.instance.upperLegLength;
            var dstHipThigh_R = (hipsY - rUpperLegJointsY) / GenericPoseManager.instance.upperLegLength;
            // The leg with the larger ratio, the more vertical thigh, decides the bend.
            float dstHipThigh = Mathf.Max(dstHipThigh_L, dstHipThigh_R);

            // acos of the clamped ratio: 1 gives 0°, 0.5 gives 60°, and 0 or below gives 90° of
            // forward bend.
            float spineAngle = Mathf.Rad2Deg * Mathf.Acos(Mathf.Clamp01(dstHipThigh));

            //Spine rotation
            Transform spine = animator.GetBoneTransform(HumanBodyBones.Spine);
            Transform chest = animator.GetBoneTransform(HumanBodyBones.Chest);
            Transform upperChest = animator.GetBoneTransform(HumanBodyBones.UpperChest);
            Quaternion spineOriginalRotation = spine.rotation;
            spine.rotation = defaultRotations[HumanBodyBones.Spine];
            spine.Rotate(transform.right, spineAngle, Space.Self);
            spine.Rotate(transform.forward, spineSideAngle, Space.Self);
            spine.rotation = Quaternion.Lerp(spineOriginalRotation, spine.rotation, blendWeight);
        }

        /// <summary>
        /// Bends the left hip and knee from GenericPoseManager joint heights and spreads the leg
        /// sideways from the 2D hip-to-ankle direction.
        /// </summary>
        void UpdateLeftLeg()
        {
            Vector2 spineCenter = (poseLeftShoulder + poseRightShoulder) * 0.5f;
            Vector2 hipCenter = (poseLeftHip + poseRightHip) * 0.5f;
            float spineLength = (spineCenter - hipCenter).magnitude;

            Vector2 leftLeg = poseLeftFoot - poseLeftHip;
            float leftLegLength = leftLeg.magnitude;

            GenericPoseData genericPose = GenericPoseManager.instance.Pose;
            float hipsY = genericPose.GetHipAveragePosition().y;
            float lUpperLegJointsY = genericPose.joints[(int)Joints.LeftKnee].position.y;
            float lLowerLegJointsY = genericPose.joints[(int)Joints.LeftFoot].position.y;

            var dstHipThigh = (hipsY - lUpperLegJointsY) / GenericPoseManager.instance.upperLegLength;
            // Hip flexion is acos of the thigh's vertical ratio, scaled by 1.2: a ratio of 0.5
            // gives 60° × 1.2 = 72°.
            float legAngle = Mathf.Rad2Deg * (Mathf.Acos(Mathf.Clamp01(dstHipThigh)));
            legAngle *= 1.2f;

            var dstKneeShin_L = (lUpperLegJointsY - lLowerLegJointsY) / GenericPoseManager.instance.lowerLegLength;
            // Knee bend comes from the shin's vertical drop over lowerLegLength, in the same way;
            // a shin hanging straight gives 0°.
            float kneeAngle = Mathf.Rad2Deg * (Mathf.Acos(Mathf.Clamp01(dstKneeShin_L)));
            kneeAngle *= 1f;

            // Sideways spread relative to straight down. It is clamped to -10°…45°, so a leg
            // angled 60° outward is held at 45°.
            float legAdductionAngle = Vector2.SignedAngle(leftLeg, -transform.up);

            if (legAdductionAngle > 45f)
            {
                legAdductionAngle = 45f;
            }
            else if (legAdductionAngle < -10f)
            {
                legAdductionAngle = -10f;
            }

            Quaternion avatarLeftLegUpperRotation = avatarLeftLegUpper.rotation;
            Quaternion avatarLeftLegLowerRotation = avatarLeftLegLower.rotation;
            // Both bones are reset before any rotation. Because the lower leg is the thigh's child
            // in a humanoid rig, the thigh Rotate calls that follow also carry the lower leg, and
            // the lower leg's own rotation adds on top.
            avatarLeftLegUpper.rotation = defaultRotations[HumanBodyBones.LeftUpperLeg];
            avatarLeftLegLower.rotation = defaultRotations[HumanBodyBones.LeftLowerLeg];

            avatarLeftLegUpper.Rotate(transform.right, -legAngle, Space.Self);
            avatarLeftLegLower.Rotate(transform.right, legAngle + kneeAngle, Space.Self);
            avatarLeftLegUpper.Rotate(transform.forward, -legAdductionAngle, Space.Self);

            // The thigh is blended first, which moves the lower leg; the lower leg's Lerp then
            // starts from the rotation captured before any changes.
            avatarLeftLegUpper.rotation = Quaternion.Lerp(avatarLeftLegUpperRotation, avatarLeftLegUpper.rotation, blendWeight);
            avatarLeftLegLower.rotation = Quaternion.Lerp(avatarLeftLegLowerRotation, avatarLeftLegLower.rotation, blendWeight);
        }

        /// <summary>
        /// Mirror of UpdateLeftLeg: the spread is clamped to -45°…10° because outward is negative
        /// on this side.
        /// </summary>
        void UpdateRightLeg()
        {
            Vector2 spineCenter = (poseLeftShoulder + poseRightShoulder) * 0.5f;
            Vector2 hipCenter = (poseLeftHip + poseRightHip) * 0.5f;
            float spineLength = (spineCenter - hipCenter).magnitude;

            Vector2 rightLeg = poseRightFoot - poseRightHip;
            float rightLegLength = rightLeg.magnitude;

            GenericPoseData genericPose = GenericPoseManager.instance.Pose;
            float hipsY = genericPose.GetHipAveragePosition().y;
            float rUpperLegJointsY = genericPose.joints[(int)Joints.RightKnee].position.y;
            float rLowerLegJointsY = genericPose.joints[(int)Joints.RightFoot].position.y;

            var dstHipThigh = (hipsY - rUpperLegJointsY) / GenericPoseManager.instance.upperLegLength;
            float legAngle = Mathf.Rad2Deg * (Mathf.Acos(Mathf.Clamp01(dstHipThigh)));
            legAngle *= 1.2f;

            var dstKneeShin_L = (rUpperLegJointsY - rLowerLegJointsY) / GenericPoseManager.instance.lowerLegLength;
            float kneeAngle = Mathf.Rad2Deg * (Mathf.Acos(Mathf.Clamp01(dstKneeShin_L)));
            kneeAngle *= 1f;

            float legAdductionAngle = Vector2.SignedAngle(rightLeg, -transform.up);

            // The clamp limits are the left leg's limits mirrored.
            if (legAdductionAngle < -45f)
            {
                legAdductionAngle = -45f;
            }
            else if (legAdductionAngle > 10f)
            {
                legAdductionAngle = 10f;
            }

            Quaternion avatarRightLegUpperRotation = avatarRightLegUpper.rotation;
            Quaternion avatarRightLegLowerRotation = avatarRightLegLower.rotation;
            avatarRightLegUpper.rotation = defaultRotations[HumanBodyBones.RightUpperLeg];
            avatarRightLegLower.rotation = defaultRotations[HumanBodyBones.RightLowerLeg];
            avatarRightLegUpper.Rotate(transform.right, -legAngle, Space.Self);
            avatarRightLegLower.Rotate(transform.right, legAngle + kneeAngle, Space.Self);
            avatarRightLegUpper.Rotate(transform.forward, -legAdductionAngle, Space.Self);
            avatarRightLegUpper.rotation = Quaternion.Lerp(avatarRightLegUpperRotation, avatarRightLegUpper.rotation, blendWeight);
            avatarRightLegLower.rotation = Quaternion.Lerp(avatarRightLegLowerRotation, avatarRightLegLower.rotation, blendWeight);
        }

        /// <summary>
        /// Keeps the hips at the rest-pose distance above the lowest foot. Example: with root y 0,
        /// defaultHipY 1 and defaultHeight -0.9, current hip y 0.8 and lowest foot 0.05, delta is
        /// 0.05 - 0.8 + 0.9 = 0.15, so the hips move to y 0.85.
        /// </summary>
        void UpdateVerticalPosition()
        {
            //-> Move the hips along the y axis
            Vector3 hipPosition = avatarHip.position;
            // Only y is replaced; the hips keep their current x and z.
            hipPosition.y = transform.position.y + defaultHipY;

            //-> Lower the hips to the level of the lowest foot
            float minY = Mathf.Min(avatarLeftFoot.position.y, avatarRightFoot.position.y);
            Vector3 delta = new Vector3(0f, minY - avatarHip.position.y - defaultHeight, 0f);

            //-> Apply the motion
            avatarHip.position = Vector3.Lerp(avatarHip.position, hipPosition - delta, 1f);
        }

        void CheckMuscleLimits()
        {

        }

        /// <summary>
        /// Straightens each arm along the root's side direction in world space. Each rotation is
        /// applied in front of the bone's current world rotation, and segments already within 5°
        /// are left alone.
        /// </summary>
        protected void SetAvatarInTpose()
        {
            var tLeft = transform.TransformDirection(Vector3.left);
            // Arms
            var leftUpperArm = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            var leftLowerArm = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            var leftHand = animator.GetBoneTransform(HumanBodyBones.LeftHand);
            if (leftUpperArm != null && leftLowerArm != null)
            {
                // The upper arm is aimed by its elbow position. It is turned before the wrist is
                // measured, because turning it moves the lower arm and hand.
                var forearm = leftLowerArm.position - leftUpperArm.position;
                var angle = Vector3.Angle(forearm, tLeft);
                if (Mathf.Abs(angle) >= 5f)
                {
                    var rotation = Quaternion.FromToRotation(forearm, tLeft);
                    leftUpperArm.rotation = rotation * leftUpperArm.rotation;
                }
                // The hand check runs only after the upper arm is set; a missing hand leaves the
                // lower arm as it is.
                if (leftHand != null)
                {
                    var wrist = leftHand.position - leftLowerArm.position;
                    angle = Vector3.Angle(wrist, tLeft);
                    if (Mathf.Abs(angle) >= 5f)
                    {
                        var rotation = Quaternion.FromToRotation(wrist, tLeft);
                        leftLowerArm.rotation = rotation * leftLowerArm.rotation;
                    }
                }
            }

            // Same steps for the right arm toward the root's right direction.
            var tRight = transform.TransformDirection(Vector3.right);
            var rightUpperArm = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
            var rightLowerArm = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
            var rightHand = animator.GetBoneTransform(HumanBodyBones.RightHand);
            if (rightUpperArm != null && rightLowerArm != null)
            {
                var forearm = rightLowerArm.position - rightUpperArm.position;
                var angle = Vector3.Angle(forearm, tRight);
                if (Mathf.Abs(angle) >= 5f)
                {
                    var rotation = Quaternion.FromToRotation(forearm, tRight);
                    rightUpperArm.rotation = rotation * rightUpperArm.rotation;
                }
                if (rightHand != null)
                {
                    var wrist = rightHand.position - rightLowerArm.position;
                    angle = Vector3.Angle(wrist, tRight);
                    if (Mathf.Abs(angle) >= 5f)
                    {
                        var rotation = Quaternion.FromToRotation(wrist, tRight);
                        rightLowerArm.rotation = rotation * rightLowerArm.rotation;
                    }
                }
            }
        }

        /// <summary>
        /// A completed gesture named "calibration" stores the limb lengths from the most recently
        /// fetched keypoints. The animator is looked up here as well in case this callback comes
        /// before Awake has set it.
        /// </summary>
        public void OnGestureCompleted(GenericGesture gesture)
        {
            if (!animator)
                animator = GetComponent<Animator>();

            if (gesture.Name == "calibration")
            {
                UpdateLegLength();
                UpdateArmLength();
                UpdateForearmLength();
                tracking = true;
            }
        }

        /// <summary>
        /// Nothing is done when a gesture ends.
        /// </summary>
        public void OnGestureEnded(GenericGesture gesture)
        {}
    }
}
