namespace LORVIVIO.Editor.UI
{
    using System;

    /// <summary>
    /// Represents a utility class used to check double values.
    /// </summary>
    public static class DoubleUtil
    {
        /// <summary>
        /// If min &gt; max, values below min return min and others may return max. The bounds are
        /// not validated.
        /// </summary>
        public static double Clamp(this in double value, in double min, in double max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        public static bool IsCloseTo(this in double a, in double b)
        {
            // The exact-equality check handles equal infinities, whose difference would be NaN.
            if (a == b)
            {
                return true;
            }

            // For example, 1.0 and 1.0 + 1e-15 give a nonzero difference, so they are not reported
            // as close.
            double difference = a - b;
            return IsZero(difference);
        }

        public static bool IsFinite(this in double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public static bool IsInfinity(this in double value)
        {
            return double.IsInfinity(value);
        }

        public static bool IsNaN(this in double value)
        {
            return double.IsNaN(value);
        }

        public static bool IsNonReal(this in double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value);
        }

        public static bool IsNotZero(this in double value)
        {
            return !IsZero(value);
        }

        public static bool IsSignificantlyGreater(this in double value1, double value2)
        {
            // True only when value1 is strictly greater and the two are not reported as close by
            // IsCloseTo.
            return value1 > value2 && !IsCloseTo(value1, value2);
        }

        public static bool IsZero(this in double value)
        {
            // double.Epsilon is the smallest positive subnormal, so only an exact zero (including
            // -0) passes this test. NaN fails it.
            return Math.Abs(value) < double.Epsilon;
        }
    }
}
