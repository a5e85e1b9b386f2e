namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Two-component single precision vector (X, Y).
    /// </summary>
    public class Vector2f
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
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs the zero vector.
        /// </summary>
        public Vector2f()
        {
        }

        /// <summary>
        /// Constructs a vector from its components.
        /// </summary>
        /// <param name="x">X component</param>
        /// <param name="y">Y component</param>
        public Vector2f(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="v">Vector to copy</param>
        public Vector2f(Vector2f v)
        {
            X = v.X;
            Y = v.Y;
        }
        #endregion // Constructor(s)

        #region Operators
        /// <summary>
        /// Component-wise addition.
        /// </summary>
        public static Vector2f operator +(Vector2f a, Vector2f b)
        {
            return (new Vector2f(a.X + b.X, a.Y + b.Y));
        }

        /// <summary>
        /// Component-wise subtraction.
        /// </summary>
        public static Vector2f operator -(Vector2f a, Vector2f b)
        {
            return (new Vector2f(a.X - b.X, a.Y - b.Y));
        }

        /// <summary>
        /// Scales a vector.
        /// </summary>
        public static Vector2f operator *(Vector2f v, float s)
        {
            return (new Vector2f(v.X * s, v.Y * s));
        }

        /// <summary>
        /// Divides each component by a scalar.
        /// </summary>
        public static Vector2f operator /(Vector2f v, float s)
        {
            return (new Vector2f(v.X / s, v.Y / s));
        }
        #endregion // Operators

        #region Static functions
        /// <summary>
        /// Dot product.
        /// </summary>
        /// <param name="a">First vector</param>
        /// <param name="b">Second vector</param>
        /// <returns>a.X * b.X + a.Y * b.Y</returns>
        public static float Dot(Vector2f a, Vector2f b)
        {
            return (a.X * b.X + a.Y * b.Y);
        }
        #endregion // Static functions

        #region Public functions
        /// <summary>
        /// Length of the vector.
        /// </summary>
        public float Magnitude()
        {
            return ((float)System.Math.Sqrt(X * X + Y * Y));
        }
        #endregion // Public functions
    }

} // LORVIVIO.Base.Math namespace
