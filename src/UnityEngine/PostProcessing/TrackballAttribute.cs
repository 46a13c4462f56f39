using UnityEngine;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Attribute used to display a class field as a trackball (like in the
    /// color grading tab).
    /// </summary>
    public sealed class TrackballAttribute : PropertyAttribute
    {
        /// <summary>
        /// Name of the method to be called on the host object of the field with
        /// this attribute.
        /// </summary>
        public readonly string method;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="method">Method name</param>
        public TrackballAttribute(string method)
        {
            // Only the method name is kept as a string, so renaming that method won't be caught at
            // compile time.
            this.method = method;
        }
    }
}
