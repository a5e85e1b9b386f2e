namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Three-component integer vector (X, Y, Z).
    /// </summary>
    public class Vector3i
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
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs a vector from its components.
        /// </summary>
        public Vector3i(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Math namespace
