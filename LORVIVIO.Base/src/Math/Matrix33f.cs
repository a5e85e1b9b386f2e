namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// 3x3 matrix held as three vectors A, B and C (the images of the X, Y and Z axes).
    /// </summary>
    public class Matrix33f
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
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs the identity matrix.
        /// </summary>
        public Matrix33f()
        {
            A = new Vector3f(1.0f, 0.0f, 0.0f);
            B = new Vector3f(0.0f, 1.0f, 0.0f);
            C = new Vector3f(0.0f, 0.0f, 1.0f);
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Math namespace
