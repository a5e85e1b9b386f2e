namespace LORVIVIO.Editor.UI
{
    using System;

    /// <summary>
    /// Represents a utility class used to check double values.
    /// </summary>
    public static class DoubleUtil
    {
        /// <summary>
        /// The gap between 1.0 and the next larger double.
        /// </summary>
        private const double MachineEpsilon = 2.2204460492503131e-016;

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

            // The tolerance grows with the size of the values, so rounding error left by
            // arithmetic is ignored. For example, 100.1 * 3 and 300.3 are reported as close.
            double tolerance = (Math.Abs(a) + Math.Abs(b) + 10.0) * MachineEpsilon;
            double difference = a - b;
            return -tolerance < difference && difference < tolerance;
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
            // Values within a few rounding steps of zero pass this test, so 0.1 + 0.2 - 0.3 counts
            // as zero. NaN fails it.
            return Math.Abs(value) < 10.0 * MachineEpsilon;
        }
    }
}
