/*
 * Stands in as a pose source that reports one user under index 1. GetGenericPoseData ignores the
 * index and returns a newly built pose after calling its Finish step.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugPoseDecoder : PoseDecoder {
	public override Dictionary<int, GenericPoseData> GetAllGenericPoses() {
		Dictionary<int, GenericPoseData> poses = new Dictionary<int, GenericPoseData>();
		poses.Add(1, GetGenericPoseData(1));
		return poses;
	}

	public override GenericPoseData GetGenericPoseData(int userIndex) {
		GenericPoseData pose = new GenericPoseData();
		pose.Finish();
		return pose;
	}

	public override int GetUserCount() {
		return 1;
	}
}
