namespace Mibelia
{
    /// <summary>
    /// Eight program choices; None has value 0 and so is the default of an unset field.
    /// </summary>
    public enum Program
    {
        None,
        Sit,
        Stand,
        Walk,
        Easy,
        Normal,
        Advanced,
        Casual
    }
}
