namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a window layout that the user has saved.
    /// </summary>
    public class UserLayout : LayoutBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UserLayout"/> class.
        /// </summary>
        public UserLayout()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the name of this layout.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Floating windows saved with this layout. This can be null if never set, and
        /// GetFloatingLayouts returns it unchanged.
        /// </summary>
        internal FloatingLayout[] Floating { get; set; }
        #endregion

        /// <inheritdoc/>
        internal override FloatingLayout[] GetFloatingLayouts()
        {
            return Floating;
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.UserLayout {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
