using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents the preview geometry shown for a drop and the element it targets.
    /// </summary>
    internal class DropPreview
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DropPreview"/> class.
        /// </summary>
        public DropPreview()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the geometry for the preview element.
        /// </summary>
        public Geometry Geometry { get; set; }

        /// <summary>
        /// Gets or sets the target element for the preview geometry.
        /// </summary>
        public UIElement Target { get; set; }
        #endregion Properties
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.DropPreview {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
