using System;

namespace LORVIVIO.Editor.UI.Docking.Layout
{
    /// <summary>
    /// Represents a layout tree that is floating on the main window.
    /// </summary>
    internal class FloatingLayout : LayoutBase
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="FloatingLayout"/> class.
        /// </summary>
        public FloatingLayout() { }
        #endregion

        #region Properties
        /// <summary>
        /// Size and position of the floating window, in the units used for saved layouts.
        /// </summary>
        public double Height { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Width { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns all the floating layouts inside this class.
        /// </summary>
        /// <returns>
        /// The floating layouts inside this class. An always empty array is returned because this
        /// layout tree component cannot contain a floating layout component.
        /// </returns>
        internal override FloatingLayout[] GetFloatingLayouts()
        {
            // A floating layout never nests another floating layout, so the result is always empty
            // and never null.
            return Array.Empty<FloatingLayout>();
        }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Layout.FloatingLayout {Class}
} // LORVIVIO.Editor.UI.Docking.Layout {Namespace}
