namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Rotation quaternion (X, Y, Z, W) where W is the scalar part; (0, 0, 0, 1) is no rotation.
    /// </summary>
    public class Quaternionf
    {
        #region Constants
        /// <summary>
        /// Tolerance used by IsIdentity, so float noise left by matrix products still counts as
        /// no rotation.
        /// </summary>
        private const float IDENTITY_TOLERANCE = 0.0001f;
        #endregion // Constants

        #region Fields
        /// <summary>
        /// X component of the vector part.
        /// </summary>
        public float X;

        /// <summary>
        /// Y component of the vector part.
        /// </summary>
        public float Y;

        /// <summary>
        /// Z component of the vector part.
        /// </summary>
        public float Z;

        /// <summary>
        /// Scalar part.
        /// </summary>
        public float W;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs the identity quaternion (0, 0, 0, 1).
        /// </summary>
        public Quaternionf()
        {
            W = 1.0f;
        }

        /// <summary>
        /// Constructs a quaternion from its components.
        /// </summary>
        public Quaternionf(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// Constructs the rotation held in the 3x3 part of a matrix. The A, B and C axes are
        /// normalised first, so a scaled matrix gives its rotation; the translation is ignored.
        /// </summary>
        /// <param name="m">Matrix whose A, B, C axes are the images of X, Y and Z.</param>
        public Quaternionf(Matrix34f m)
        {
            Vector3f a = Vector3f.Normalise(m.A);
            Vector3f b = Vector3f.Normalise(m.B);
            Vector3f c = Vector3f.Normalise(m.C);

            // With the axes as the columns of R: R00 = a.X, R10 = a.Y, R20 = a.Z, R01 = b.X ...
            float trace = a.X + b.Y + c.Z;
            if (trace > 0.0f)
            {
                float s = (float)System.Math.Sqrt(trace + 1.0f) * 2.0f;
                W = 0.25f * s;
                X = (b.Z - c.Y) / s;
                Y = (c.X - a.Z) / s;
                Z = (a.Y - b.X) / s;
            }
            else if (a.X > b.Y && a.X > c.Z)
            {
                float s = (float)System.Math.Sqrt(1.0f + a.X - b.Y - c.Z) * 2.0f;
                W = (b.Z - c.Y) / s;
                X = 0.25f * s;
                Y = (b.X + a.Y) / s;
                Z = (c.X + a.Z) / s;
            }
            else if (b.Y > c.Z)
            {
                float s = (float)System.Math.Sqrt(1.0f + b.Y - a.X - c.Z) * 2.0f;
                W = (c.X - a.Z) / s;
                X = (b.X + a.Y) / s;
                Y = 0.25f * s;
                Z = (c.Y + b.Z) / s;
            }
            else
            {
                float s = (float)System.Math.Sqrt(1.0f + c.Z - a.X - b.Y) * 2.0f;
                W = (a.Y - b.X) / s;
                X = (c.X + a.Z) / s;
                Y = (c.Y + b.Z) / s;
                Z = 0.25f * s;
            }
        }
        #endregion // Constructor(s)

        #region Static functions
        /// <summary>
        /// The rotation held in the 3x3 part of a matrix (see the matrix constructor).
        /// </summary>
        public static Quaternionf FromMatrix34(Matrix34f m)
        {
            return (new Quaternionf(m));
        }

        /// <summary>
        /// Four-dimensional dot product.
        /// </summary>
        public static float Dot(Quaternionf a, Quaternionf b)
        {
            return (a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W);
        }
        #endregion // Static functions

        #region Public functions
        /// <summary>
        /// Scales this quaternion to unit length. The zero quaternion is left as it is.
        /// </summary>
        public void Normalise()
        {
            float length = (float)System.Math.Sqrt(Dot(this, this));
            if (length > 0.0f)
            {
                X /= length;
                Y /= length;
                Z /= length;
                W /= length;
            }
        }

        /// <summary>
        /// Inverts this quaternion in place (conjugate divided by the squared length), so it
        /// describes the opposite rotation.
        /// </summary>
        public void Invert()
        {
            float lengthSq = Dot(this, this);
            if (lengthSq > 0.0f)
            {
                X = -X / lengthSq;
                Y = -Y / lengthSq;
                Z = -Z / lengthSq;
                W = W / lengthSq;
            }
        }

        /// <summary>
        /// Negates this quaternion when it lies more than 90 degrees (in 4D) from other, so that a
        /// following Slerp between the two takes the shorter path. The rotation is unchanged.
        /// </summary>
        public void PrepareSlerp(Quaternionf other)
        {
            if (Dot(this, other) < 0.0f)
            {
                X = -X;
                Y = -Y;
                Z = -Z;
                W = -W;
            }
        }

        /// <summary>
        /// Sets this quaternion to the spherical interpolation from a (t = 0) to b (t = 1).
        /// a or b may be this quaternion.
        /// </summary>
        public void Slerp(float t, Quaternionf a, Quaternionf b)
        {
            float cosOmega = Dot(a, b);
            float scaleA, scaleB;
            if (System.Math.Abs(cosOmega) > 0.9999f)
            {
                // Nearly parallel: linear interpolation avoids dividing by sin(omega) ~ 0.
                scaleA = 1.0f - t;
                scaleB = t;
            }
            else
            {
                float omega = (float)System.Math.Acos(cosOmega);
                float sinOmega = (float)System.Math.Sin(omega);
                scaleA = (float)System.Math.Sin((1.0f - t) * omega) / sinOmega;
                scaleB = (float)System.Math.Sin(t * omega) / sinOmega;
            }

            float x = scaleA * a.X + scaleB * b.X;
            float y = scaleA * a.Y + scaleB * b.Y;
            float z = scaleA * a.Z + scaleB * b.Z;
            float w = scaleA * a.W + scaleB * b.W;
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// True when this quaternion is no rotation, within a small tolerance; q and -q are the
        /// same rotation, so W may be 1 or -1.
        /// </summary>
        public bool IsIdentity()
        {
            return (System.Math.Abs(X) <= IDENTITY_TOLERANCE &&
                    System.Math.Abs(Y) <= IDENTITY_TOLERANCE &&
                    System.Math.Abs(Z) <= IDENTITY_TOLERANCE &&
                    System.Math.Abs(System.Math.Abs(W) - 1.0f) <= IDENTITY_TOLERANCE);
        }
        #endregion // Public functions
    }

} // LORVIVIO.Base.Math namespace
