namespace ProGrids
{
    /// <summary>
    /// Seven length units with default numbering, from 0 (Meter) to 6 (Parsec).
    /// </summary>
    public enum SnapUnit
    {
        Meter,
        Centimeter,
        Millimeter,
        Inch,
        Foot,
        Yard,
        Parsec
    }
}
