using System;

namespace LORVIVIO.TechArt.Math
{
    public static class Utility
    {
        
        /// <summary>
        /// Returns a value from an input range at the given percent.
        /// </summary>
        public static float GetValueFromRange(float RangeLower, float RangeUpper, float Percent)
        {
            // With reversed limits, swap them and mirror the percent so 0 still maps to the first
            // argument; GetValueFromRange(10, 0, 0.25) gives 7.5.
            if (RangeLower > RangeUpper)
            {
                float FTemp = RangeLower;
                RangeLower = RangeUpper;
                RangeUpper = FTemp;
                Percent = 1f - Percent;
            }
            // Percent is not clamped, so values outside 0 to 1 extrapolate.
            return RangeLower + (System.Math.Abs(RangeLower - RangeUpper) * Percent);
        }
    }
}
