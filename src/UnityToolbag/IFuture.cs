namespace UnityToolbag
{
    /// <summary>
    /// The callback receives the future itself.
    /// </summary>
    public delegate void FutureCallback<T>(IFuture<T> future);
}
