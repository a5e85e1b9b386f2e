namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// 3x4 affine transform held as four vectors: A, B and C are the images of the X, Y and Z
    /// axes and D is the translation, so a point p maps to p.X * A + p.Y * B + p.Z * C + D.
    /// </summary>
    /// <remarks>
    /// Products compose right to left, as with column vectors: (m * n) * p is m * (n * p), so a
    /// node relative to its parent is parentInverse * node.
    /// A reference type: Transform, Scale, RotateUnitAxis and FromQuaternionf change the matrix
    /// (or vector) they act on; Inverse and Transpose return new matrices.
    /// </remarks>
    public class Matrix34f
    {
        #region Fields
        /// <summary>
        /// Image of the X axis.
        /// </summary>
        public Vector3f A;

        /// <summary>
        /// Image of the Y axis.
        /// </summary>
        public Vector3f B;

        /// <summary>
        /// Image of the Z axis.
        /// </summary>
        public Vector3f C;

        /// <summary>
        /// Translation.
        /// </summary>
        public Vector3f D;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// A new identity matrix (a new instance each time, so callers may change it).
        /// </summary>
        public static Matrix34f Identity
        {
            get { return (new Matrix34f()); }
        }

        /// <summary>
        /// The translation (D); setting it stores a copy of the value.
        /// </summary>
        public Vector3f Translation
        {
            get { return (D); }
            set { D = new Vector3f(value); }
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructs the identity matrix.
        /// </summary>
        public Matrix34f()
        {
            A = new Vector3f(1.0f, 0.0f, 0.0f);
            B = new Vector3f(0.0f, 1.0f, 0.0f);
            C = new Vector3f(0.0f, 0.0f, 1.0f);
            D = new Vector3f();
        }

        /// <summary>
        /// Constructs a matrix from copies of its four vectors.
        /// </summary>
        /// <param name="a">Image of the X axis</param>
        /// <param name="b">Image of the Y axis</param>
        /// <param name="c">Image of the Z axis</param>
        /// <param name="d">Translation</param>
        public Matrix34f(Vector3f a, Vector3f b, Vector3f c, Vector3f d)
        {
            A = new Vector3f(a);
            B = new Vector3f(b);
            C = new Vector3f(c);
            D = new Vector3f(d);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public Matrix34f(Matrix34f m)
            : this(m.A, m.B, m.C, m.D)
        {
        }

        /// <summary>
        /// Constructs the rotation described by a unit quaternion, with no translation.
        /// </summary>
        public Matrix34f(Quaternionf q)
        {
            D = new Vector3f();
            FromQuaternionf(q);
        }
        #endregion // Constructor(s)

        #region Operators
        /// <summary>
        /// Composition: the result applies n first and then m.
        /// </summary>
        public static Matrix34f operator *(Matrix34f m, Matrix34f n)
        {
            return (new Matrix34f(m.Rotate(n.A), m.Rotate(n.B), m.Rotate(n.C), m * n.D));
        }

        /// <summary>
        /// Transforms a point (rotation, scale and translation); v is unchanged.
        /// </summary>
        public static Vector3f operator *(Matrix34f m, Vector3f v)
        {
            return (m.Rotate(v) + m.D);
        }
        #endregion // Operators

        #region Public functions
        /// <summary>
        /// Transforms a point in place: v becomes v.X * A + v.Y * B + v.Z * C + D.
        /// </summary>
        public void Transform(Vector3f v)
        {
            Vector3f result = this * v;
            v.X = result.X;
            v.Y = result.Y;
            v.Z = result.Z;
        }

        /// <summary>
        /// Returns the inverse transform, so that m.Inverse() * (m * p) is p. This matrix is
        /// unchanged. A singular 3x3 part (a zero scale) gives non-finite values.
        /// </summary>
        public Matrix34f Inverse()
        {
            // The inverse of [A B C] has the rows (B x C, C x A, A x B) / det.
            Vector3f r0 = Vector3f.Cross(B, C);
            Vector3f r1 = Vector3f.Cross(C, A);
            Vector3f r2 = Vector3f.Cross(A, B);
            float invDet = 1.0f / Vector3f.Dot(A, r0);
            r0 *= invDet;
            r1 *= invDet;
            r2 *= invDet;

            Matrix34f result = new Matrix34f(
                new Vector3f(r0.X, r1.X, r2.X),
                new Vector3f(r0.Y, r1.Y, r2.Y),
                new Vector3f(r0.Z, r1.Z, r2.Z),
                new Vector3f());
            result.D = -result.Rotate(D);
            return (result);
        }

        /// <summary>
        /// Returns a copy with the 3x3 part transposed; the translation is copied unchanged. For a
        /// pure rotation this is the inverse rotation. This matrix is unchanged.
        /// </summary>
        public Matrix34f Transpose()
        {
            return (new Matrix34f(
                new Vector3f(A.X, B.X, C.X),
                new Vector3f(A.Y, B.Y, C.Y),
                new Vector3f(A.Z, B.Z, C.Z),
                D));
        }

        /// <summary>
        /// Scales the local axes in place: A by x, B by y and C by z. The translation is kept.
        /// </summary>
        public void Scale(float x, float y, float z)
        {
            A = A * x;
            B = B * y;
            C = C * z;
        }

        /// <summary>
        /// Euler angles in radians, for the rotation X first, then Y, then Z (EulerOrder.XYZ).
        /// The axes are normalised first, so scale does not change the angles. Y lies within
        /// [-pi/2, pi/2].
        /// </summary>
        public Vector3f ToEulers()
        {
            Vector3f a = Vector3f.Normalise(A);
            Vector3f b = Vector3f.Normalise(B);
            Vector3f c = Vector3f.Normalise(C);
            float sinY = System.Math.Max(-1.0f, System.Math.Min(1.0f, -a.Z));
            return (new Vector3f(
                (float)System.Math.Atan2(b.Z, c.Z),
                (float)System.Math.Asin(sinY),
                (float)System.Math.Atan2(a.Y, a.X)));
        }

        /// <summary>
        /// Replaces the 3x3 part with the rotation of a unit quaternion; the translation is kept.
        /// </summary>
        public void FromQuaternionf(Quaternionf q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;

            A = new Vector3f(1.0f - 2.0f * (yy + zz), 2.0f * (xy + zw), 2.0f * (xz - yw));
            B = new Vector3f(2.0f * (xy - zw), 1.0f - 2.0f * (xx + zz), 2.0f * (yz + xw));
            C = new Vector3f(2.0f * (xz + yw), 2.0f * (yz - xw), 1.0f - 2.0f * (xx + yy));
        }

        /// <summary>
        /// Rotates the 3x3 part in place by theta radians about a unit axis (anticlockwise looking
        /// down the axis). The rotation applies after the existing one; the translation is kept.
        /// </summary>
        public void RotateUnitAxis(Vector3f axis, float theta)
        {
            float c = (float)System.Math.Cos(theta);
            float s = (float)System.Math.Sin(theta);
            float t = 1.0f - c;

            // Rodrigues' rotation matrix, given by the images of the three axes.
            Matrix34f rotation = new Matrix34f(
                new Vector3f(t * axis.X * axis.X + c, t * axis.X * axis.Y + s * axis.Z, t * axis.X * axis.Z - s * axis.Y),
                new Vector3f(t * axis.X * axis.Y - s * axis.Z, t * axis.Y * axis.Y + c, t * axis.Y * axis.Z + s * axis.X),
                new Vector3f(t * axis.X * axis.Z + s * axis.Y, t * axis.Y * axis.Z - s * axis.X, t * axis.Z * axis.Z + c),
                new Vector3f());

            A = rotation.Rotate(A);
            B = rotation.Rotate(B);
            C = rotation.Rotate(C);
        }
        #endregion // Public functions

        #region Private functions
        /// <summary>
        /// Applies only the 3x3 part to a vector (a direction), returning a new vector.
        /// </summary>
        private Vector3f Rotate(Vector3f v)
        {
            return (new Vector3f(
                v.X * A.X + v.Y * B.X + v.Z * C.X,
                v.X * A.Y + v.Y * B.Y + v.Z * C.Y,
                v.X * A.Z + v.Y * B.Z + v.Z * C.Z));
        }
        #endregion // Private functions
    }

} // LORVIVIO.Base.Math namespace
