namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a layout tree that isn't attached to anything. This is mainly used for checking
    /// to see whether the layout is valid.
    /// </summary>
    internal class CurrentLayout : LayoutBase
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CurrentLayout"/> class.
        /// </summary>
        public CurrentLayout() { }
        #endregion

        #region Properties
        /// <summary>
        /// May be null when the layout has no floating entries, and that null is returned
        /// unchanged.
        /// </summary>
        public FloatingLayout[] Floating { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns all the floating layouts inside this class.
        /// </summary>
        /// <returns>A collection of floating layouts inside this class.</returns>
        internal override FloatingLayout[] GetFloatingLayouts()
        {
            // Returns the stored array itself, so changes a caller makes to it alter this layout.
            return Floating;
        }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Layout.CurrentLayout {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
