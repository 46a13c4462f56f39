namespace Mibelia
{
    /// <summary>
    /// Sixteen game kinds with default numbering, from 0 (Squat) to 15 (Physio); inserting a member
    /// shifts every later value.
    /// </summary>
    public enum Game
    {
        Squat,
        Walk,
        Paddle,
        HandPedal,
        RockLift,
        Flight,
        Climb,
        Stairs,
        Jump,
        Flap,
        Windmill,
        InternalRotation,
        ExternalRotation,
        Idle,
        Spline,
        Physio
    }
}
