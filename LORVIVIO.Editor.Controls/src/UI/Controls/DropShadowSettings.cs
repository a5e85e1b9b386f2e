using System.Windows;
using System.Windows.Media;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// The colours and shape of the drop shadow shown around an open flyout.
    /// </summary>
    public class DropShadowSettings
    {
        #region Properties
        /// <summary>
        /// Gets or sets the background colour of the flyout.
        /// </summary>
        public Color Background { get; set; }

        /// <summary>
        /// Gets or sets the border colour of the flyout.
        /// </summary>
        public Color Border { get; set; }

        /// <summary>
        /// Gets or sets the colour of the highlight between a menu bar item and its flyout.
        /// </summary>
        public Color Highlight { get; set; }

        /// <summary>
        /// Gets or sets the size of the element the flyout is placed against.
        /// </summary>
        public Size PlacementTargetSize { get; set; }

        /// <summary>
        /// Gets or sets the kind of shadow.
        /// </summary>
        public FlyoutDropShadowType Type { get; set; }
        #endregion // Properties
    } // LORVIVIO.Editor.UI.Controls.DropShadowSettings {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
