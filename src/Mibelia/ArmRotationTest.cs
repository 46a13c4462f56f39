/*
 * Each frame, once a user is detected, each of two pivots is turned toward its arm's direction:
 * the vector from the midpoint of that side's shoulder and hip to its hand. Start finds a
 * PoseNetPoseDecoder in the scene and launches it.
 */
using UnityEngine;

namespace Mibelia {
	/// <summary>
	/// Control Sqores with arms similar to arm wrestling
	/// </summary>
	public class ArmRotationTest : MonoBehaviour {

		public Transform rightPivot;
		public Transform rightLookAt;
		public Transform leftPivot;
		public Transform leftLookAt;
		
		private PoseNetPoseDecoder poseNet;

		private void Start() {
			if(!poseNet) {
				poseNet = FindObjectOfType<PoseNetPoseDecoder>();
			}
			if(poseNet) {
				poseNet.LaunchPoseNet();
			}
		}

		// Update is called once per frame
		void Update() {

			if(GenericPoseManager.instance == null || !GenericPoseManager.instance.UserDetected) {
				return;
			}

			Vector3 rightWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHand].position.ToVector3();
			// The base point is the midpoint of shoulder and hip. For example, a shoulder at y 1.0
			// and a hip at y 0.0 give y 0.5.
			Vector3 rightShoulder = (GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightShoulder].position.ToVector3() +
				GestureManager.instance.poseManager.Pose.joints[(int)Joints.RightHip].position.ToVector3()) * 0.5f;
			Vector3 rightDirVector = rightWrist - rightShoulder;
			// The target is placed at the direction vector in its parent's local space. LookAt
			// then turns the pivot's forward axis toward the hand.
			rightLookAt.localPosition = rightDirVector;
			rightPivot.LookAt(rightLookAt);

			Vector3 leftWrist = GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHand].position.ToVector3();
			Vector3 leftShoulder = (GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftShoulder].position.ToVector3() +
				GestureManager.instance.poseManager.Pose.joints[(int)Joints.LeftHip].position.ToVector3()) * 0.5f;
			Vector3 leftDirVector = leftWrist - leftShoulder;
			leftLookAt.localPosition = leftDirVector;
			leftPivot.LookAt(leftLookAt);
		}
	}
}
