using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents an icon.
    /// </summary>
    public partial class RsIcon
    {
        #region Private Data Members
        /// <summary>
        /// Typed wrapper behind SourceProperty; a change re-coerces Visibility and rewires the
        /// VisualInvalidated subscription.
        /// </summary>
        private static readonly
            DependencyProperty<RsIcon, IconSource> _source;
        #endregion // Private Data Members

        #region Properties
        /// <summary>
        /// Gets or sets the icon to display.
        /// </summary>
        public IconSource Source
        {
            // Setting null collapses the icon through visibility coercion.
            get { return _source.GetValue(this); }
            set { _source.SetValue(this, value); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.UI.Controls.Icons {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
