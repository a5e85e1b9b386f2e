using System;

namespace LORVIVIO.Editor.Attributes
{
    /// <summary>
    /// Specifies that the property is to be arranged as a matrix UI item. X and Y specifying its
    /// dimension.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MatrixSizeAttribute : Attribute
    {
        public MatrixSizeAttribute(int x, int y)
        {
            // Both dimensions must be 3 or 4, so 3x3, 3x4, 4x3 and 4x4 are the only accepted
            // shapes.
            if ((x != 3 && x != 4) || (y != 3 && y != 4))
            {
                throw new NotSupportedException("Row and Column count can only be 3 or 4");
            }

            X = x;
            Y = y;
        }

        /// <summary>
        /// Gets the matrix X dimension.
        /// </summary>
        public int X { get; private set; }

        /// <summary>
        /// Gets the matrix Y dimension.
        /// </summary>
        public int Y { get; private set; }
    } // LORVIVIO.Editor.Attributes.MatrixSizeAttribute
} // LORVIVIO.Editor.Attributes
