using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// Summary statistics over sequences of numbers.
    /// </summary>
    public static class StatisticsExtensions
    {
        /// <summary>
        /// Standard deviation of the values about their mean (population form: the root of the mean
        /// squared difference); 0 for an empty sequence or a single value.
        /// </summary>
        public static double CalculateStdDev(this IEnumerable<float> values)
        {
            float[] items = values.ToArray();
            if (items.Length == 0)
                return 0.0;
            double mean = items.Average();
            double variance = items.Sum(item => (item - mean) * (item - mean)) / items.Length;
            return System.Math.Sqrt(variance);
        }
    }
}
