namespace UnityToolbag
{
    /// <summary>
    /// Four future states with explicit values from 0 to 3; Pending, with value 0, is the default.
    /// </summary>
    public enum FutureState
    {
        Pending = 0,
        Processing = 1,
        Success = 2,
        Error = 3
    }
}
