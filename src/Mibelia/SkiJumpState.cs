namespace Mibelia
{
    /// <summary>
    /// Three jump phases with default numbering: jumping 0, midAir 1, landed 2.
    /// </summary>
    public enum SkiJumpState
    {
        jumping,
        midAir,
        landed
    }
}
