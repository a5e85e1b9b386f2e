using System;
using System.Collections.Generic;

namespace LORVIVIO.Base.Math
{
    /// <summary>
    /// Various math related global utility functions
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 2-dimensional determinant.
        /// </summary>
        /// <param name="a">1,1</param>
        /// <param name="b">1,2</param>
        /// <param name="c">2,1</param>
        /// <param name="d">2,2</param>
        /// <returns></returns>
        internal static float Det22(float a, float b,
                                    float c, float d)
        {
            return a * d - b * c;
        }

        /// <summary>
        /// 3-dimensional determinant.
        /// </summary>
        /// <param name="ax">1,1</param>
        /// <param name="ay">1,2</param>
        /// <param name="az">1,3</param>
        /// <param name="bx">2,1</param>
        /// <param name="by">2,2</param>
        /// <param name="bz">2,3</param>
        /// <param name="cx">3,1</param>
        /// <param name="cy">3,2</param>
        /// <param name="cz">3,3</param>
        /// <returns></returns>
        internal static float Det33(float ax, float ay, float az,
                                    float bx, float by, float bz,
                                    float cx, float cy, float cz)
        {
            // Rule-of-Sarrus expansion; for the identity matrix only ax*by*cz is nonzero, giving
            // 1.
            return (ax * by * cz + ay * bz * cx + az * bx * cy -
                    ax * bz * cy - ay * bx * cz - az * by * cx);
        }

        /// <summary>
        /// Performs an in-place fabs on an 1D array of floats.
        /// </summary>
        /// <param name="array">Input 1D array, output 1D array.</param>
        public static void Absf(float[] array)
        {
            int n = array.Length;
            for (int i = 0; i < n; i++)
            {
                // The result is written back into the same array, so the caller's data is
                // overwritten.
                array[i] = (float)System.Math.Abs(array[i]);
            }
        }
        
        /// <summary>
        /// Returns the maximum of the parameters given.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static T Maximum<T>(params T[] args)
            where T : IComparable
        {
            // An empty argument list throws IndexOutOfRangeException; the first element is
            // compared against itself, which is harmless.
            T max = args[0];
            foreach (T t in args)
                if (t.CompareTo(max) > 0)
                    max = t;

            return max;
        }

        /// <summary>
        /// Returns the minimum of the parameters given.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static T Minimum<T>(params T[] args)
            where T : IComparable
        {
            // An empty argument list throws here, as in Maximum.
            T min = args[0];
            foreach (T t in args)
                if (t.CompareTo(min) < 0)
                    min = t;

            return min;
        }

        /// <summary>
        /// Performs a fast and easy swap.
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// Rounds a floating-point number to the nearest integer.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="minThreshold">Absolute minimum distance to be rounded to the nearest integer (<=0 ?).</param>
        /// <param name="maxThreshold">Absolute maximum distance to be roudned to the nearest integer (>=1 ?).</param>
        /// <returns></returns>
        public static float RoundNearest(float input,
            float minThreshold = 0.001f, float maxThreshold = 0.999f)
        {
            // The cast truncates toward zero, so diff is the fractional part's magnitude; for
            // -2.9996 diff is 0.9996, which exceeds 0.999 and rounds to -3.
            float diff = System.Math.Abs(input - (int)input);
            if (diff < minThreshold || diff > maxThreshold)
            {
                // Math.Round uses banker's rounding, but this branch only runs near a whole
                // number, so midpoint cases cannot arise with the default thresholds.
                return ((float)System.Math.Round(input));
            }
            else
            {
                // Values not close to a whole number are returned unchanged, not rounded.
                return (input);
            }
        }

        /// <summary>
        /// Returns the minimum signed projected value of a list of points onto an axis.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="axis">Normalized projection axis (not checked).</param>
        /// <returns></returns>
        public static float MinProjectedAxisValue(IEnumerable<Vector2f> points, Vector2f axis)
        {
            // With no points the result stays float.MaxValue, so callers see a sentinel instead of
            // an error.
            float minProj = float.MaxValue;
            foreach (Vector2f p in points)
            {
                // Without a unit axis the projections are scaled by the axis length but still keep
                // their order.
                float proj = Vector2f.Dot(p, axis);
                if (proj < minProj)
                {
                    minProj = proj;
                }
            }
            return (minProj);
        }

        /// <summary>
        /// Returns the maximum signed projected value of a list of points onto an axis.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="axis">Normalized projection axis (not checked).</param>
        /// <returns></returns>
        public static float MaxProjectedAxisValue(IEnumerable<Vector2f> points, Vector2f axis)
        {
            // With no points the result stays float.MinValue.
            float maxProj = float.MinValue;
            foreach (Vector2f p in points)
            {
                float proj = Vector2f.Dot(p, axis);
                if (proj > maxProj)
                {
                    maxProj = proj;
                }
            }
            return (maxProj);
        }
    }
}
