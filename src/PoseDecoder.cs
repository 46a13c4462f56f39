/*
 * Abstract base for components that supply pose data: a user count, one user's pose, or all poses
 * keyed by id.
 */
using Mibelia;
using System.Collections.Generic;
using UnityEngine;

public abstract class PoseDecoder : MonoBehaviour
{
    public abstract int GetUserCount();

    public abstract Dictionary<int, GenericPoseData> GetAllGenericPoses();
    public abstract GenericPoseData GetGenericPoseData(int userIndex);
}
