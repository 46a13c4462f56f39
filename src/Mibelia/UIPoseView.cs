using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Places child RectTransforms named after pose joints, scaled from pose units to UI units.
    /// </summary>
    public class UIPoseView : MonoBehaviour
    {
        public float scale = 120.0f;
        public float adjustedScale = 120.0f;
        public Vector2 offset = Vector2.zero;
        public GameObject squatBaseline;
        private void OnEnable()
        {

            if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null && JSONHandler.instance.currentConfig.AdditionalSettings != null && JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode)
            {
                // Laptop mode enlarges the figure by a third, shifts it down by 1.25 pose units
                // and hides the squat baseline.
                adjustedScale = scale * 1.333f;
                offset = new Vector2(0,-1.25f);
                if (squatBaseline != null)
                {
                    squatBaseline.SetActive(false);
                }
            }
        }
        // Update is called once per frame
        void Update()
        {
            if (GenericPoseManager.instance == null || GenericPoseManager.instance.Pose == null)
            {
                return;
            }

            GenericPoseData pose = GenericPoseManager.instance.Pose;
            // Calculate shoulder average position.
            var shoulderPos = pose.GetShoulderAveragePosition();

            // Y as a guide to detect pose display going out bounds.
            float overflowOffsetY = 0.0f;

            // Figure out, if the top of pose display should be moved down a bit
            // to fit on the scoreboard with random testing play area positions.
            if ((shoulderPos.y + offset.y) * adjustedScale > 100.0f)
            {
                overflowOffsetY = (((shoulderPos.y + offset.y)) * adjustedScale) - 100.0f;
            }

            Vector2 overflowOffset = new Vector2(0, -overflowOffsetY);

            // Go through all the defined joints in defined pose and display on
            // RectTransforms defined in this UIPoseView.
            foreach (GenericJointData jointData in pose.joints)
            {
                // Joints without a matching child are skipped.
                Transform jt = transform.Find(jointData.name);

                if (jt)
                {
                    jt.localPosition = (jointData.position.ToVector() + offset) * adjustedScale + overflowOffset;
                }

                if (squatBaseline != null)
                {
                    // The baseline does not depend on the joint, so placing it once per joint
                    // gives the same result each time.
                    squatBaseline.transform.localPosition = ((new Vector2(0, pose.squatBaseline) + offset) * adjustedScale) + overflowOffset;
                }                
            }

            // In laptop mode the knees and feet are not taken from tracking; each is drawn 0.8
            // pose units straight below the joint above it. The Find calls throw if any of these
            // children is missing.
            if (JSONHandler.instance != null && JSONHandler.instance.currentConfig != null && JSONHandler.instance.currentConfig.AdditionalSettings != null && JSONHandler.instance.currentConfig.AdditionalSettings.laptopMode)
            {
                transform.Find("LeftKnee").localPosition = transform.Find("LeftHip").localPosition + new Vector3(0, -0.8f) * adjustedScale;
                transform.Find("RightKnee").localPosition = transform.Find("RightHip").localPosition + new Vector3(0, -0.8f) * adjustedScale;

                transform.Find("LeftFoot").localPosition = transform.Find("LeftKnee").localPosition + new Vector3(0, -0.8f) * adjustedScale;
                transform.Find("RightFoot").localPosition = transform.Find("RightKnee").localPosition + new Vector3(0, -0.8f) * adjustedScale;
            }
        }
    }
}
