/*
 * Adds a constructor that builds the vector from a tunable's X, Y and Z, cast to float, and a
 * static straight-line distance between two vectors.
 */
using System;
using LORVIVIO.TechArt.Metadata.Objects;

namespace LORVIVIO.TechArt.Math
{
    public class Vector3 : LORVIVIO.ManagedRage.Math.Vector3
    {
        public Vector3(Vector3Tunable SourceVector3Tunable)
            : base((float)SourceVector3Tunable.X, (float)SourceVector3Tunable.Y, (float)SourceVector3Tunable.Z)
        {
        }

        public Vector3()
        {
        }

        public static float Distance(Vector3 A, Vector3 B)
        {
            // Computed in double, then narrowed to float; for example (0,0,0) to (3,4,0) gives
            // sqrt(9+16+0) = 5.
            return (float)System.Math.Sqrt(System.Math.Pow(A.x - B.x, 2) + System.Math.Pow(A.y - B.y, 2) + System.Math.Pow(A.z - B.z, 2));
        }
    }
}
