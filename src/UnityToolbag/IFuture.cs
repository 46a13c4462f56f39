namespace UnityToolbag
{
    /// <summary>
    /// The callback receives the future itself.
    /// </summary>
    public delegate void FutureCallback<T>(IFuture<T> future);
}

namespace UnityToolbag
{
    /// <summary>
    /// A value that becomes available later; its callbacks receive it.
    /// </summary>
    public interface IFuture<T>
    {
    }
}
