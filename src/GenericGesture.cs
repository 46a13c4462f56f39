/// <summary>
/// Gesture contract: a name, plus a progress value computed from pose data.
/// </summary>
public interface GenericGesture
{
    string Name { get; }
    float GetProgress(GenericPoseData pose);
}
