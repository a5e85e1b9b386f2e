using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Pair of widths for the left and right sides. The default value has both sides at 0. Equality
    /// and hashing use both sides.
    /// </summary>
    public struct WidthDimension
    {
        private double _left;
        private double _right;
        public WidthDimension(double left, double right)
        {
            _left = left;
            _right = right;
        }

        #region Properties
        public double Left { get { return _left; } }

        public double Right { get { return _right; } }
        #endregion

        #region Operators
        /// <summary>
        /// Compares two <see cref="WidthDimension"/> values for equality.
        /// </summary>
        /// <param name="dimension1">A <see cref="WidthDimension"/>.</param>
        /// <param name="dimension2">A <see cref="WidthDimension"/>.</param>
        /// <returns>Returns the result of the comparison.</returns>
        public static bool operator ==(WidthDimension dimension1, WidthDimension dimension2)
        {
            // Uses double ==, so a NaN side makes this false even against the same value, while
            // Equals treats NaN as equal to NaN.
            return dimension1.Left == dimension2.Left &&
                dimension1.Right == dimension2.Right;
        }

        /// <summary>
        /// Compares two <see cref="WidthDimension"/> values for inequality.
        /// </summary>
        /// <param name="dimension1">A <see cref="WidthDimension"/>.</param>
        /// <param name="dimension2">A <see cref="WidthDimension"/>.</param>
        /// <returns>Returns the result of the comparison.</returns>
        public static bool operator !=(WidthDimension dimension1, WidthDimension dimension2)
        {
            return !(dimension1 == dimension2);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a value indicating whether the two specified width dimension values are
        /// equal.
        /// </summary>
        /// <param name="dimension1"></param>
        /// <param name="dimension2"></param>
        /// <returns></returns>
        public static bool Equals(WidthDimension dimension1, WidthDimension dimension2)
        {
            // double.Equals counts NaN as equal to NaN, so this can be true where == is false.
            return dimension1.Left.Equals(dimension2.Left) &&
                dimension1.Right.Equals(dimension2.Right);
        }

        /// <summary>
        /// Returns a value indicating whether the specified object is a WidthDimension value and if it
        /// is equal to this value.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool Equals(object o)
        {
            // Only a boxed WidthDimension passes. Any other type, or null, gives false.
            if (o == null || !(o is WidthDimension))
            {
                return false;
            }

            WidthDimension value = ((WidthDimension)o);
            return Equals(this, value);
        }

        /// <summary>
        /// Returns a value indicating whether the specified WidthDimension value and is equal to
        /// this value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Equals(WidthDimension value)
        {
            return Equals(this, value);
        }

        /// <summary>
        /// Returns the hash code for this value.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR of the two hashes: (1,2) and (2,1) hash alike, and any value with Left equal to
            // Right hashes to 0.
            return Left.GetHashCode() ^
                Right.GetHashCode();
        }

        /// <summary>
        /// Returns a string representation of this width dimension
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null provider formats with the current culture, so the decimal separator follows
            // the thread culture. Under the invariant culture, 1.5 and 2 give "1.5,2".
            return String.Format(null, "{0},{1}", _left, _right);
        }

        /// <summary>
        /// Returns a string representation of this width dimension, using the
        /// specified format provider
        /// </summary>
        /// <returns></returns>
        public string ToString(IFormatProvider provider)
        {
            return string.Format(provider, "{0},{1}", _left, _right);
        }
        #endregion
    } // LORVIVIO.Editor.WidthDimension
} // LORVIVIO.Editor namespace
