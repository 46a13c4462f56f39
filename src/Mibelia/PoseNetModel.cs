namespace Mibelia
{
    /// <summary>
    /// Four model levels named in lower case, numbered 0 (low) to 3 (veryHigh).
    /// </summary>
    public enum PoseNetModel
    {
        low,
        medium,
        high,
        veryHigh
    }
}
