namespace LORVIVIO.Base.Math
{

    /// <summary>
    /// Two-component integer vector (X, Y). Equal components mean equal vectors, so it can key a
    /// dictionary of grid cells.
    /// </summary>
    public class Vector2i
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
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Constructs a vector from its components.
        /// </summary>
        public Vector2i(int x, int y)
        {
            X = x;
            Y = y;
        }
        #endregion // Constructor(s)

        #region Object overrides
        /// <summary>
        /// Component-wise equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            Vector2i other = obj as Vector2i;
            return (other != null && other.X == X && other.Y == Y);
        }

        /// <summary>
        /// Hash of both components.
        /// </summary>
        public override int GetHashCode()
        {
            return ((X * 397) ^ Y);
        }
        #endregion // Object overrides
    }

} // LORVIVIO.Base.Math namespace
