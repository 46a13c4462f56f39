/*
 * Maps distance above the floor to the range 0 to 1 at a scale of 4.5, so about 0.22 units reads
 * as a full jump.
 */
using UnityEngine;

public class JumpGesture : GenericGesture {
    private readonly float sensitivity = 4.5f;

    public string Name { get { return "jump"; } }

    public float GetProgress(GenericPoseData pose) {
        return Mathf.Clamp01(pose.distanceFromFloor * sensitivity);
    }
}
