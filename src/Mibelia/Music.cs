namespace Mibelia
{
    /// <summary>
    /// Four music states; None, with value 0, is what an unset field of this type holds.
    /// </summary>
    public enum Music
    {
        None,
        Idle,
        Game,
        Score
    }
}
