/*
 * Drives a stick-figure avatar from the tracked pose. Each frame it rescales the joints so the
 * lower foot sits at the bottom and the spine-shoulder at a fixed height, moves same-named child
 * transforms there and redraws the limb lines. In laptop mode the legs are replaced by straight
 * ones hanging from the hips.
 */
using UnityEngine;

namespace Mibelia
{
    public class HolePlayer : MonoBehaviour
    {
        public float shoulderTargetHeight = 1.25f;
        private float adjustedScale = 0.5f;
        /// <summary>
        /// Added after scaling, which lifts the whole figure 0.225 units.
        /// </summary>
        private Vector2 finalOffsetAdjust = new Vector2(0, 0.225f);

        public Transform[] legs;
        public LineRenderer legsLine;
        public Transform[] arms;
        public LineRenderer armsLine;
        public Transform[] body;
        public LineRenderer bodyLine;

        void Update()
        {
            if (GenericPoseManager.instance == null || GenericPoseManager.instance.Pose == null)
            {
                return;
            }

            GenericPoseData data = GenericPoseManager.instance.Pose;
            float headHeight = 0;
            float bottomHeight = 0;

            // The bottom is the lower of the two feet. A value of 0 doubles as not-yet-set, so a
            // foot at exactly y 0 is replaced by the other foot's height.
            foreach (GenericJointData joint in data.joints)
            {
                if (joint.name.Equals("SpineShoulder"))
                    headHeight = joint.position.ToVector().y;
                else if (joint.name.Equals("LeftFoot"))
                {
                    if (bottomHeight == 0)
                    {
                        bottomHeight = joint.position.ToVector().y;
                    }
                    else if (bottomHeight > joint.position.ToVector().y)
                    {
                        bottomHeight = joint.position.ToVector().y;
                    }

                }
                else if (joint.name.Equals("RightFoot"))
                {
                    if (bottomHeight == 0)
                    {
                        bottomHeight = joint.position.ToVector().y;
                    }
                    else if (bottomHeight > joint.position.ToVector().y)
                    {
                        bottomHeight = joint.position.ToVector().y;
                    }
                }
            }

            Vector2 jointOffset = new Vector2(0, -bottomHeight);
            // Maps the shoulder-to-foot span onto shoulderTargetHeight. E.g. shoulder y 1.4 and
            // lowest foot -0.1 give scale 1.25 / 1.5 ≈ 0.83, so a hip at y 0.65 lands at (0.65 +
            // 0.1) × 0.83 + 0.225 ≈ 0.85, the feet at 0.225 and the shoulder at 1.475.
            float scale = shoulderTargetHeight / (headHeight - bottomHeight);

            foreach (GenericJointData joint in data.joints)
            {
                // Joints with no child of the same name are skipped.
                Transform jointTransform = transform.Find(joint.name);
                if (jointTransform)
                {
                    jointTransform.localPosition = (joint.position.ToVector() + jointOffset) * scale + finalOffsetAdjust;
                }
            }

            if (JSONHandler.instance && JSONHandler.instance.currentConfig != null && JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode)
            {
                // Fixed legs: knees go 0.4 below the hips and feet 0.4 below the knees, so knees
                // must be set before feet, and all six named children must exist.
                transform.Find("LeftKnee").localPosition = transform.Find("LeftHip").localPosition + new Vector3(0, -0.8f) * adjustedScale;
                transform.Find("RightKnee").localPosition = transform.Find("RightHip").localPosition + new Vector3(0, -0.8f) * adjustedScale;

                transform.Find("LeftFoot").localPosition = transform.Find("LeftKnee").localPosition + new Vector3(0, -0.8f) * adjustedScale;
                transform.Find("RightFoot").localPosition = transform.Find("RightKnee").localPosition + new Vector3(0, -0.8f) * adjustedScale;
            }

            // legs and arms need six entries and body needs four; the lines use world positions.
            legsLine.positionCount = 6;
            legsLine.SetPositions(new Vector3[]{legs[0].position, legs[1].position, legs[2].position, legs[3].position, legs[4].position, legs[5].position});

            armsLine.positionCount = 6;
            armsLine.SetPositions(new Vector3[]{arms[0].position, arms[1].position, arms[2].position, arms[3].position, arms[4].position, arms[5].position});

            bodyLine.positionCount = 4;
            bodyLine.SetPositions(new Vector3[] { body[0].position, body[1].position, body[2].position, body[3].position });
        }
    }
}
