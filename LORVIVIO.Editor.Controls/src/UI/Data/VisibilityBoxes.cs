using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides pre-boxed instances of the <see cref="Visibility"/> type.
    /// </summary>
    public static class VisibilityBoxes
    {
        /// <summary>
        /// A pre-boxed instance of the <see cref="Visibility.Collapsed"/> value.
        /// </summary>
        public static readonly object Collapsed = Visibility.Collapsed;

        /// <summary>
        /// A pre-boxed instance of the <see cref="Visibility.Hidden"/> value.
        /// </summary>
        public static readonly object Hidden = Visibility.Hidden;

        /// <summary>
        /// A pre-boxed instance of the <see cref="Visibility.Visible"/> value.
        /// </summary>
        public static readonly object Visible = Visibility.Visible;

        #region Methods

        /// <summary>
        /// Boxes the specified <see cref="Visibility"/> value into a
        /// <see cref="System.Object"/>.
        /// </summary>
        /// <param name="value">
        /// The value to be boxed.
        /// </param>
        /// <returns>
        /// The boxed value.
        /// </returns>
        public static object Box(Visibility value)
        {
            switch (value)
            {
            case Visibility.Visible:
                return Visible;

            case Visibility.Collapsed:
                return Collapsed;

            case Visibility.Hidden:
                return Hidden;

            // Values outside the three defined members are boxed as Visible.
            default:
                // Only the three shared objects are ever returned.
                return Visible;
            }
        }

        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.VisibilityBoxes {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
