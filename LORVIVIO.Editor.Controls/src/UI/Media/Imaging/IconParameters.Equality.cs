namespace LORVIVIO.Editor.UI.Media.Imaging
{
    public partial class IconParameters
    {
        #region Methods
        /// <summary>
        /// Determines whether two distinct, non-null parameter sets ask for the same icon: the
        /// same size, theme background and enabled state.
        /// </summary>
        /// <param name="a">The first parameters.</param>
        /// <param name="b">The second parameters.</param>
        /// <returns>True if both ask for the same icon; otherwise, false.</returns>
        private static bool EqualsCore(IconParameters a, IconParameters b)
        {
            return a.Size == b.Size
                && a.Enabled == b.Enabled
                && a.ThemeBackground.Equals(b.ThemeBackground);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Media.Imaging.IconParameters {Class}
} // LORVIVIO.Editor.UI.Media.Imaging {Namespace}
