namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// 4x4 matrix held as four vectors A, B, C and D, as read from and written to remote widgets.
    /// </summary>
    public class Matrix44f
    {
        #region Fields
        /// <summary>
        /// First vector.
        /// </summary>
        public Vector4f A;

        /// <summary>
        /// Second vector.
        /// </summary>
        public Vector4f B;

        /// <summary>
        /// Third vector.
        /// </summary>
        public Vector4f C;

        /// <summary>
        /// Fourth vector.
        /// </summary>
        public Vector4f D;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs the identity matrix.
        /// </summary>
        public Matrix44f()
        {
            A = new Vector4f(1.0f, 0.0f, 0.0f, 0.0f);
            B = new Vector4f(0.0f, 1.0f, 0.0f, 0.0f);
            C = new Vector4f(0.0f, 0.0f, 1.0f, 0.0f);
            D = new Vector4f(0.0f, 0.0f, 0.0f, 1.0f);
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Math namespace
