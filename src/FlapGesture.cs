/*
 * Detects flapping from how fast the summed angle of both arms away from straight down is
 * changing. That speed is smoothed over frames, and a 0 to 1 progress value rises while it stays
 * near a target.
 */
using UnityEngine;

public class FlapGesture : GenericGesture {
    private readonly float targetSpeed = 8.5f;

    private float lastAngle;
    private float progress;
    private float speed;

    public string Name => "flap";

    public float GetProgress(GenericPoseData pose) {
        Vector2 leftHand = pose.joints[(int)Joints.LeftHand].position.ToVector2();
        Vector2 rightHand = pose.joints[(int)Joints.RightHand].position.ToVector2();
        Vector2 leftShoulder = pose.joints[(int)Joints.LeftShoulder].position.ToVector2();
        Vector2 rightShoulder = pose.joints[(int)Joints.RightShoulder].position.ToVector2();

        Vector2 leftArm = leftHand - leftShoulder;
        Vector2 rightArm = rightHand - rightShoulder;
        // Vector2.Angle gives degrees from 0 to 180, so the sum runs from 0 to 360. A falling sum,
        // with the arms coming down, yields positive speed.
        float leftSin = Vector2.Angle(leftArm, Vector2.down);
        float rightSin = Vector2.Angle(rightArm, Vector2.down);
        float angleSin = leftSin + rightSin;
        float speedSin = angleSin - lastAngle;
        // Speed blends toward the negated per-frame change scaled by deltaTime times 100, using a
        // blend weight of deltaTime times 10.
        speed = Mathf.Lerp(speed, -speedSin * Time.deltaTime * 100, Time.deltaTime * 10);

        // Progress grows 4 per second while speed is between 0.5 and 16.5, within 8 of 8.5, and
        // drops 1 per second otherwise. It is clamped to the range 0 to 1.
        if(Mathf.Abs(speed - targetSpeed) < 8.0f) {
            progress += Time.deltaTime * 4.0f;
        } else {
            progress -= Time.deltaTime;
        }

        lastAngle = angleSin;
        progress = Mathf.Clamp01(progress);

        return progress;
    }
}
