namespace Mibelia
{
    /// <summary>
    /// Eleven operation kinds with default numbering, from 0 (Equals) to 10 (Ln).
    /// </summary>
    public enum MathRunnerOperation
    {
        Equals,
        Plus,
        Minus,
        Times,
        Divided,
        SquareRoot,
        Power,
        Sin,
        Cos,
        Log,
        Ln
    }
}
