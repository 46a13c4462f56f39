/// <summary>
/// Scores right-hand height against a point 0.05 above the right shoulder: 1 when level, more when
/// higher, unclamped.
/// </summary>
public class RaiseRightHandGesture : GenericGesture
{
    public string Name { get { return "raiseRightHand"; } }

    public float GetProgress(GenericPoseData pose)
    {
        float hand = pose.joints[(int)Joints.RightHand].position.y;
        float torso = pose.joints[(int)Joints.RightShoulder].position.y + 0.05f;
        // Shoulder at 1.0 (so torso is 1.05) with the hand at 0.5 gives 1 - 0.55/1.05 ≈ 0.48.
        return 1.0f - (torso - hand) / torso;
    }
}
