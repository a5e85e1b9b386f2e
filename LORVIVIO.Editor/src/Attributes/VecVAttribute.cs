using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the generated model property should be rendered as a Vector value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VecVAttribute : Attribute
    {
        public VecVAttribute(int size)
        {
            // Only sizes 2, 3 and 4 are accepted. For example, 1 or 5 throws NotSupportedException
            // when the attribute is instantiated via reflection.
            if (size < 2 || size > 4)
            {
                throw new NotSupportedException("Only Vec[2|3|4]V and Pos3V are supported");
            }

            Size = size;
        }

        /// <summary>
        /// Gets the size of the vector defined by the C# struct.
        /// </summary>
        public int Size { get; private set; }
    } // LORVIVIO.Editor.Attributes.VecVAttribute
} // LORVIVIO.Editor.Attributes
