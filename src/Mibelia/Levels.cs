namespace Mibelia
{
    /// <summary>
    /// Exercise-program levels; the values are the level dropdown's indices.
    /// </summary>
    public enum Levels
    {
        WarmUp,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5
    }
}
