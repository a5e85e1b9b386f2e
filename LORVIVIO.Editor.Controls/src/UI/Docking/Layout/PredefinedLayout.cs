using System;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a predefined window layout that the user can select to replace the
    /// current layout.
    /// </summary>
    public class PredefinedLayout : LayoutBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PredefinedLayout"/> class.
        /// </summary>
        public PredefinedLayout() : base(true)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether this layout is the default layout for
        /// the window it is being assigned to.
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets the name of this layout.
        /// </summary>
        public string Name { get; set; }
        #endregion

        /// <inheritdoc/>
        internal override FloatingLayout[] GetFloatingLayouts()
        {
            // Built-in layouts carry no floating windows. An empty array is returned rather than
            // null, so callers can iterate it directly.
            return Array.Empty<FloatingLayout>();
        }
    } // LORVIVIO.Editor.UI.Docking.Layout.PredefinedLayout {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
