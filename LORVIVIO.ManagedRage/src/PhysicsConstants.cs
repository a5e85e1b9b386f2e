using System;

namespace LORVIVIO.ManagedRage
{
    /// <summary>
    /// The physics engine's collision distance margins, as bound builders give them to new bounds.
    /// </summary>
    public static class PhysicsConstants
    {
        /// <summary>
        /// Margin of convex primitives (boxes, spheres, capsules, cylinders).
        /// </summary>
        public static readonly float ConvexDistanceMargin = 0.04f;

        /// <summary>
        /// Margin of concave bounds (geometry and BVH).
        /// </summary>
        public static readonly float ConcaveDistanceMargin = 0.005f;
    }
} // namespace LORVIVIO.ManagedRage
