using System;

namespace LORVIVIO.Base.Math
{
    /// <summary>
    /// Plane, stored as (A,B,C,D) - same as Vector4f.
    /// </summary>
    public class Plane : Vector4f
    {
        #region Constructor(s)
        public Plane()
            : base()
        {
        }

        /// <summary>
        /// Constructs a plane
        /// </summary>
        /// <param name="normal">Normal</param>
        /// <param name="point">Point</param>
        public Plane(Vector3f normal, Vector3f point)
        {
            X = normal.X;
            Y = normal.Y;
            Z = normal.Z;

            // W is chosen so that the given point satisfies AX + BY + CZ + W = 0; the normal is
            // kept as given, not normalised.
            W = (-X * point.X) - (Y * point.Y) - (Z * point.Z);
        }

        /// <summary>
        /// Constructs a plane given three points.
        /// </summary>
        /// <param name="a">Point a</param>
        /// <param name="b">Point b</param>
        /// <param name="c">Point c</param>
        public Plane(Vector3f a, Vector3f b, Vector3f c)
        {
            ComputePlane(a, b, c);
        }
        #endregion // Constructor(s)

        #region Private functions
        /// <summary>
        /// Computes the plane given three points and sets X, Y, Z and W.
        /// </summary>
        /// <param name="a">Point a</param>
        /// <param name="b">Point b</param>
        /// <param name="c">Point c</param>
        private void ComputePlane( Vector3f a, Vector3f b, Vector3f c )
        {
            Vector3f ab = (a - b);
            Vector3f cb = (c - b);
            Vector3f n = (Vector3f.Cross(ab, cb));
            // Normalising makes A, B and C a unit normal, so the plane equation yields signed
            // distances; collinear or coincident points give a zero cross product.
            n.Normalise();

            X = n.X;
            Y = n.Y;
            Z = n.Z;

            // Any of the three points would give the same W; b is used because both edge vectors
            // start from it.
            W = (-n.X * b.X) - (n.Y * b.Y) - (n.Z * b.Z);
        }
        #endregion Private functions

        #region Public functions
        /// <summary>
        /// Accessor for the normal of the plane.
        /// </summary>
        /// <returns></returns>
        public Vector3f GetNormal()
        {
            return (new Vector3f(X, Y, Z));
        }

        /// <summary>
        /// Computes the Z coordinate when given the X and Y coordinates.
        /// </summary>
        /// <remarks>
        /// X * a + Y * b + Z * c + d = 0 -->
        /// X * a + Y * b + Z * c = -d -->
        /// Z * c = -d - (X * a + Y * b) -->
        /// Z = -(X * a + Y * b + d) / c
        /// </remarks>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public float GetZCoordinate(float x, float y)
        {
            // Z is zero for a plane parallel to the Z axis, which divides by zero; for example
            // normal (0,0,2) with W = -4 gives Z = 2 for every x and y.
            return (-((X * x + Y * y + W) / Z));
        }
        #endregion Public functions
    }

} // LORVIVIO.Base.Math namespace
