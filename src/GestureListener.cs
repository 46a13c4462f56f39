/// <summary>
/// Two callbacks, one for a completed gesture and one for an ended gesture.
/// </summary>
public interface GestureListener
{
    void OnGestureCompleted(GenericGesture gesture);

    void OnGestureEnded(GenericGesture gesture);
}
