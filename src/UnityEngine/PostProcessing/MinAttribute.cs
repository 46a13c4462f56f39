using UnityEngine;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Attribute used on a class field to specify a lower bound for this field.
    /// </summary>
    public sealed class MinAttribute : PropertyAttribute
    {
        /// <summary>
        /// The enforced minimum for this field.
        /// </summary>
        public readonly float min;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="min">Minimum value</param>
        public MinAttribute(float min)
        {
            // The bound is only stored here; nothing in this class clamps the field.
            this.min = min;
        }
    }
}
