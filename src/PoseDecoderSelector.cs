/*
 * Pose decoder that forwards to the first decoder in its list reporting users, and records that
 * index both on the instance and in a static field.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoseDecoderSelector : PoseDecoder
{
    public List<PoseDecoder> decoders;

    public int selectedDecoderIndex { get; private set; }

    public static int lastActiveDecoderIndex = -1;

    public override int GetUserCount()
    {
        return 0;
    }

    public override Dictionary<int, GenericPoseData> GetAllGenericPoses()
    {
        // Reset on every call, so -1 means no decoder had users this time; the static field keeps
        // the last index found.
        selectedDecoderIndex = -1;

        for (int i = 0; i < decoders.Count; i++)
        {
            if (decoders[i].GetUserCount() > 0)
            {
                selectedDecoderIndex = i;
                lastActiveDecoderIndex = i;
                // The global flag is true only when the first list entry is the active one.
                Mibelia.MibevikData.Instance.kinectSensor = lastActiveDecoderIndex == 0;
                return decoders[i].GetAllGenericPoses();
            }
        }

        // With no users anywhere, the result is an empty dictionary.
        return new Dictionary<int, GenericPoseData>();
    }

    public override GenericPoseData GetGenericPoseData(int userIndex)
    {
        return new GenericPoseData();
    }
}
