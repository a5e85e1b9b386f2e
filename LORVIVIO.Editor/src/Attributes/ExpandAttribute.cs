using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that a class or structure should be displayed expanded by default.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class ExpandAttribute : Attribute
    {
        /// <summary>
        /// AttributeTargets.All allows this on any member, not only on classes or structures.
        /// </summary>
        public ExpandAttribute(bool expand)
        {
            Expand = expand;
        }

        /// <summary>
        /// Gets a value indicating whether this class should be displayed expanded on the property
        /// grid.
        /// </summary>
        public bool Expand { get; }
    } // LORVIVIO.Editor.Attributes.ExpandAttribute
} // LORVIVIO.Editor.Attributes
