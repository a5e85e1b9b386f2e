using System;

namespace LORVIVIO.Pipeline.Services.InstancePlacement
{
    /// <summary>
    /// Bounds helpers for instance placement.
    /// </summary>
    public static class BoundsProcessing
    {
        /// <summary>
        /// Round a coordinate to the nearest whole unit (halves away from zero), so that
        /// bounds and primitives line up on the placement grid.
        /// </summary>
        public static float RoundNearest(float value)
        {
            return ((float)System.Math.Round(value, MidpointRounding.AwayFromZero));
        }
    }
} // LORVIVIO.Pipeline.Services.InstancePlacement namespace
