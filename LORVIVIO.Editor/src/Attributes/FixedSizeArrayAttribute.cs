using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the property is an 'FixedSizeArray' whose size is represented as an array of
    /// ints.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FixedSizeArrayAttribute : Attribute
    {
        public FixedSizeArrayAttribute(int[] sizes)
        {
            // The array is stored by reference, so code changing it through Sizes alters the
            // attribute's reported sizes.
            Sizes = sizes;
        }

        /// <summary>
        /// Gets the array of sizes for this property.
        /// </summary>
        public int[] Sizes { get; }
    } // LORVIVIO.Editor.Attributes.FixedSizeArrayAttribute
} // LORVIVIO.Editor.Attributes
