using System;
using System.Globalization;

namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Three-component single precision vector (X, Y, Z).
    /// </summary>
    /// <remarks>
    /// A reference type: operators return new vectors, while Normalise, RotateAboutAxis and
    /// Matrix34f.Transform change the vector they are called on.
    /// </remarks>
    public class Vector3f
    {
        #region Fields
        /// <summary>
        /// X component.
        /// </summary>
        public float X;

        /// <summary>
        /// Y component.
        /// </summary>
        public float Y;

        /// <summary>
        /// Z component.
        /// </summary>
        public float Z;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// A new zero vector (a new instance each time, so callers may change it).
        /// </summary>
        public static Vector3f Zero
        {
            get { return (new Vector3f()); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructs the zero vector.
        /// </summary>
        public Vector3f()
        {
        }

        /// <summary>
        /// Constructs a vector from its components.
        /// </summary>
        /// <param name="x">X component</param>
        /// <param name="y">Y component</param>
        /// <param name="z">Z component</param>
        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="v">Vector to copy</param>
        public Vector3f(Vector3f v)
        {
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }
        #endregion // Constructor(s)

        #region Operators
        /// <summary>
        /// Component-wise addition.
        /// </summary>
        public static Vector3f operator +(Vector3f a, Vector3f b)
        {
            return (new Vector3f(a.X + b.X, a.Y + b.Y, a.Z + b.Z));
        }

        /// <summary>
        /// Component-wise subtraction.
        /// </summary>
        public static Vector3f operator -(Vector3f a, Vector3f b)
        {
            return (new Vector3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z));
        }

        /// <summary>
        /// Negation.
        /// </summary>
        public static Vector3f operator -(Vector3f v)
        {
            return (new Vector3f(-v.X, -v.Y, -v.Z));
        }

        /// <summary>
        /// Scales a vector.
        /// </summary>
        public static Vector3f operator *(Vector3f v, float s)
        {
            return (new Vector3f(v.X * s, v.Y * s, v.Z * s));
        }

        /// <summary>
        /// Scales a vector.
        /// </summary>
        public static Vector3f operator *(float s, Vector3f v)
        {
            return (v * s);
        }

        /// <summary>
        /// Divides each component by a scalar.
        /// </summary>
        public static Vector3f operator /(Vector3f v, float s)
        {
            return (new Vector3f(v.X / s, v.Y / s, v.Z / s));
        }
        #endregion // Operators

        #region Static functions
        /// <summary>
        /// Dot product.
        /// </summary>
        public static float Dot(Vector3f a, Vector3f b)
        {
            return (a.X * b.X + a.Y * b.Y + a.Z * b.Z);
        }

        /// <summary>
        /// Cross product a × b (right-handed: X × Y = Z).
        /// </summary>
        public static Vector3f Cross(Vector3f a, Vector3f b)
        {
            return (new Vector3f(a.Y * b.Z - a.Z * b.Y,
                                 a.Z * b.X - a.X * b.Z,
                                 a.X * b.Y - a.Y * b.X));
        }

        /// <summary>
        /// Returns a unit-length copy of v; v itself is unchanged.
        /// </summary>
        public static Vector3f Normalise(Vector3f v)
        {
            Vector3f result = new Vector3f(v);
            result.Normalise();
            return (result);
        }
        #endregion // Static functions

        #region Public functions
        /// <summary>
        /// Length of the vector.
        /// </summary>
        public float Magnitude()
        {
            return ((float)System.Math.Sqrt(X * X + Y * Y + Z * Z));
        }

        /// <summary>
        /// Scales this vector to unit length. The zero vector is left as it is.
        /// </summary>
        public void Normalise()
        {
            float magnitude = Magnitude();
            if (magnitude > 0.0f)
            {
                X /= magnitude;
                Y /= magnitude;
                Z /= magnitude;
            }
        }

        /// <summary>
        /// Distance from this point to another.
        /// </summary>
        public float Dist(Vector3f v)
        {
            return ((float)System.Math.Sqrt(Dist2(v)));
        }

        /// <summary>
        /// Squared distance from this point to another.
        /// </summary>
        public float Dist2(Vector3f v)
        {
            float dx = X - v.X;
            float dy = Y - v.Y;
            float dz = Z - v.Z;
            return (dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// Rotates this vector in place by an angle about one of the coordinate axes.
        /// </summary>
        /// <param name="radians">Angle in radians, anticlockwise looking down the axis.</param>
        /// <param name="axis">'x', 'y' or 'z' (either case).</param>
        public void RotateAboutAxis(float radians, char axis)
        {
            float c = (float)System.Math.Cos(radians);
            float s = (float)System.Math.Sin(radians);
            float x = X, y = Y, z = Z;
            switch (Char.ToLowerInvariant(axis))
            {
                case 'x':
                    Y = y * c - z * s;
                    Z = y * s + z * c;
                    break;
                case 'y':
                    Z = z * c - x * s;
                    X = z * s + x * c;
                    break;
                case 'z':
                    X = x * c - y * s;
                    Y = x * s + y * c;
                    break;
                default:
                    throw new ArgumentException("Axis must be 'x', 'y' or 'z'.", "axis");
            }
        }

        /// <summary>
        /// Converts to an integer vector, rounding each component to the nearest integer.
        /// </summary>
        public Vector3i ToVector3i()
        {
            return (new Vector3i((int)System.Math.Round(X), (int)System.Math.Round(Y), (int)System.Math.Round(Z)));
        }
        #endregion // Public functions

        #region Object overrides
        /// <summary>
        /// Returns "X, Y, Z" in the invariant culture.
        /// </summary>
        public override string ToString()
        {
            return (String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z));
        }
        #endregion // Object overrides
    }

} // LORVIVIO.Base.Math namespace
