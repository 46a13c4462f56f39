/*
 * Each frame turns the elbow-to-hand position of the right arm into an angle and eases armPivot's
 * Z rotation toward it. The sign of the angle comes from which side of the elbow the hand is on.
 * Start launches the pose decoder and hides "UIObjects(Clone)" if it exists.
 */
using UnityEngine;
using TMPro;

namespace Mibelia {

	/// <summary>
	/// A single player arm wrestling minigame, where you control pivot angle based on your arm position
	/// </summary>
	public class ArmWrestling : MonoBehaviour
	{

		public Transform armPivot;
		public TextMeshProUGUI debugText;
		private PoseNetPoseDecoder poseNet;

		private float forearmLength = 0.5f;

		private bool showDebugInfo = true;

		void Start()
		{
			if (!poseNet)
			{
				poseNet = FindObjectOfType<PoseNetPoseDecoder>();
			}
			poseNet.LaunchPoseNet();
			GameObject.Find("UIObjects(Clone)")?.SetActive(false);
		}

		void Update()
		{
			if (GestureManager.instance && GestureManager.instance.poseManager.Pose != null)
			{
				bool useRightHand = true;

				Vector3 smallBone, bigBone;
				if (useRightHand)
				{
					smallBone = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightElbow].position.ToVector3();
					bigBone = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
				}
				else
				{
					smallBone = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftElbow].position.ToVector3();
					bigBone = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
				}

				float angle = 0f;
				float sin = 0f;

				// When the hand and elbow are at the same height, the forearm is horizontal, which
				// maps to 90 degrees.
				if (bigBone.y == smallBone.y)
				{
					angle = 90f;
				}
				else if (bigBone.y > smallBone.y)
				{
					// Hand is higher than elbow
					float length = (smallBone - bigBone).magnitude;
					// Sine is the horizontal offset divided by the measured forearm length. For
					// example, an offset of 0.3 with a length of 0.5 gives 0.6, about 36.9
					// degrees.
					sin = Mathf.Abs(smallBone.x - bigBone.x) / length;
					if (sin > 1f)
					{
						sin = 0.999999f; // Ensure arcsin is defined
					}
					angle = Mathf.Asin(sin) * Mathf.Rad2Deg;
				}
				else
				{
					// Hand is beneath elbow
					sin = Mathf.Abs(smallBone.y - bigBone.y) / forearmLength;
					if (sin > 1f)
					{
						sin = 0.999999f; // Ensure arcsin is defined
					}
					// The vertical drop is divided by the fixed forearmLength, and 90 is added.
					// For example, a drop of 0.25 gives 30 + 90 = 120 degrees, and drops of 0.5 or
					// more clamp to nearly 180.
					angle = (Mathf.Asin(sin) * Mathf.Rad2Deg) + 90f;
				}


				if (armPivot != null)
				{
					if (useRightHand)
					{
						if (bigBone.x < smallBone.x)
						{
							// Each frame the pivot moves a tenth of the way toward the target, so
							// the easing speed depends on frame rate.
							armPivot.rotation = Quaternion.Lerp(armPivot.rotation, Quaternion.Euler(0, 0, angle), 0.1f);
						}
						else
						{
							armPivot.rotation = Quaternion.Lerp(armPivot.rotation, Quaternion.Euler(0, 0, -angle), 0.1f);
						}
					}
					else
					{
						if (bigBone.x > smallBone.x)
						{
							armPivot.rotation = Quaternion.Lerp(armPivot.rotation, Quaternion.Euler(0, 0, -angle), 0.1f);
						}
						else
						{
							armPivot.rotation = Quaternion.Lerp(armPivot.rotation, Quaternion.Euler(0, 0, angle), 0.1f);
						}
					}
				}

				if (showDebugInfo)
				{
					debugText.text = string.Format("Arm angle: {0}", angle.ToString("0.0"));
				}

			}
		}

	}
}
