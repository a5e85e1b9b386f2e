using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a path based icon.
    /// </summary>
    public partial class RsPathIcon
    {
        #region Private Data Members
        /// <summary>
        /// Typed wrappers for the public identifiers in the Api file; each value is copied into a
        /// new PathIconResource whenever resources are rebuilt.
        /// </summary>
        private static readonly
            DependencyProperty<RsPathIcon, bool> _allowThemeInversion;

        /// <summary>
        /// A null geometry makes GetResource return null, so nothing is drawn.
        /// </summary>
        private static readonly
            DependencyProperty<RsPathIcon, System.Windows.Media.Geometry> _data;

        private static readonly
            DependencyProperty<RsPathIcon, System.Windows.Media.Brush> _fill;

        private static readonly
            DependencyProperty<RsPathIcon, System.Windows.Media.Stretch> _stretch;

        private static readonly
            DependencyProperty<RsPathIcon, System.Windows.Media.Brush> _stroke;

        /// <summary>
        /// StrokeThickness has no default value set here, so it has the default for double, 0, and
        /// no outline is drawn until it is set.
        /// </summary>
        private static readonly
            DependencyProperty<RsPathIcon, double> _strokeThickness;
        #endregion // Private Data Members

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the theme inversion should be allowed.
        /// </summary>
        public bool AllowThemeInversion
        {
            get { return _allowThemeInversion.GetValue(this); }
            set { _allowThemeInversion.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the path geometry data that determines the shape of the icon.
        /// </summary>
        public System.Windows.Media.Geometry Data
        {
            get { return _data.GetValue(this); }
            set { _data.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a brush which specifies how to fill the specified geometry.
        /// </summary>
        public System.Windows.Media.Brush Fill
        {
            get { return _fill.GetValue(this); }
            set { _fill.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating what happens when a child object does not
        /// fill the containing element.
        /// </summary>
        public System.Windows.Media.Stretch Stretch
        {
            get { return _stretch.GetValue(this); }
            set { _stretch.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a brush which specifies how to paint the outline
        /// of the geometry represented by the specified icon.
        /// </summary>
        public System.Windows.Media.Brush Stroke
        {
            get { return _stroke.GetValue(this); }
            set { _stroke.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the width of the stroke or outline around the icon.
        /// </summary>
        public double StrokeThickness
        {
            get { return _strokeThickness.GetValue(this); }
            set { _strokeThickness.SetValue(this, value); }
        }
        #endregion // Properties
    } // LORVIVIO.Editor.UI.Controls.PathIcon {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
