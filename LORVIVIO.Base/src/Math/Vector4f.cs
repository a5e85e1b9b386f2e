namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Four-component single precision vector (X, Y, Z, W); also the storage of Plane.
    /// </summary>
    public class Vector4f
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

        /// <summary>
        /// W component.
        /// </summary>
        public float W;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs the zero vector.
        /// </summary>
        public Vector4f()
        {
        }

        /// <summary>
        /// Constructs a vector from its components.
        /// </summary>
        /// <param name="x">X component</param>
        /// <param name="y">Y component</param>
        /// <param name="z">Z component</param>
        /// <param name="w">W component</param>
        public Vector4f(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Math namespace
