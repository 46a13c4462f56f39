using UnityEngine;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Attribute used to group trackball fields together.
    /// </summary>
    public sealed class TrackballGroupAttribute : PropertyAttribute
    {
    }
}
