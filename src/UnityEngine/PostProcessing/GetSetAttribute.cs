using UnityEngine;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Attribute used on a class field so it can be correctly overriden using
    /// the built-in property drawers.
    /// </summary>
    public sealed class GetSetAttribute : PropertyAttribute
    {
        /// <summary>
        /// Name of the field used in the property drawer.
        /// </summary>
        public readonly string name;

        /// <summary>
        /// Tells if the drawer should be automatically refreshed when the value is changed in the editor.
        /// </summary>
        public bool dirty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="name">Name of the field to override</param>
        public GetSetAttribute(string name)
        {
            // Readonly, so the field name is fixed where the attribute is applied; dirty stays
            // false unless set in that usage.
            this.name = name;
        }
    }
}
