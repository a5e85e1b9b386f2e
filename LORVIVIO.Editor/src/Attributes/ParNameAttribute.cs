using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Provides a way to specify the par parser name for the target property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParNameAttribute : Attribute
    {
        /// <summary>
        /// The name is stored verbatim. Null is accepted.
        /// </summary>
        public ParNameAttribute(string parName)
        {
            ParName = parName;
        }

        /// <summary>
        /// Gets the par name for the property that contain this attribute.
        /// </summary>
        public string ParName { get; }
    } // LORVIVIO.Editor.Attributes.ParNameAttribute
} // LORVIVIO.Editor.Attributes
