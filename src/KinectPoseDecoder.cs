/*
 * Pose decoder that reports zero users. Its all-poses dictionary holds one entry under key 1,
 * whose value comes from GetGenericPoseData(0), which returns null.
 */
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable

public class KinectPoseDecoder : PoseDecoder
{
    private float floorHeight;
    private float feetHeight;

    void Start()
    {
    }

	void Update() 
	{
		
	}

    public override int GetUserCount()
    {
		return 0;
    }

    public override Dictionary<int, GenericPoseData> GetAllGenericPoses()
    {
        Dictionary<int, GenericPoseData> playersGenericDataCopy = new Dictionary<int, GenericPoseData>();
        playersGenericDataCopy.Add(1, GetGenericPoseData(0));
        return playersGenericDataCopy;
    }

    public override GenericPoseData GetGenericPoseData(int userId)
    {
		return null;
    }
}
