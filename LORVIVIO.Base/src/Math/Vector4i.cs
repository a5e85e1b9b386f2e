namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Four-component integer vector (X, Y, Z, W), for example an RGBA colour.
    /// </summary>
    public class Vector4i
    {
        #region Fields
        /// <summary>
        /// X component.
        /// </summary>
        public int X;

        /// <summary>
        /// Y component.
        /// </summary>
        public int Y;

        /// <summary>
        /// Z component.
        /// </summary>
        public int Z;

        /// <summary>
        /// W component.
        /// </summary>
        public int W;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs a vector from its components.
        /// </summary>
        public Vector4i(int x, int y, int z, int w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Math namespace
