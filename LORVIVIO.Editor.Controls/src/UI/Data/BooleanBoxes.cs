namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides pre-boxed instances of the <see cref="System.Boolean"/> type.
    /// </summary>
    public static class BooleanBoxes
    {
        /// <summary>
        /// A pre-boxed instance of the <see cref="System.Boolean.FalseString"/> value.
        /// </summary>
        public static readonly object False = false;

        /// <summary>
        /// A pre-boxed instance of the <see cref="System.Boolean.TrueString"/> value.
        /// </summary>
        public static readonly object True = true;

        #region Methods

        /// <summary>
        /// Boxes the specified <see cref="System.Boolean"/> value into a
        /// <see cref="System.Object"/>.
        /// </summary>
        /// <param name="value">
        /// The value to be boxed.
        /// </param>
        /// <returns>
        /// The boxed value.
        /// </returns>
        public static object Box(bool value)
        {
            // Returns one of two shared objects, so repeated boxing allocates nothing and
            // reference comparison of results works.
            return value ? True : False;
        }

        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.BooleanBoxes {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
