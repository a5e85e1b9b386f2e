using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;
using LORVIVIO.Editor.UI.Media.Imaging;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a icon that is described by a <see cref="Data"/> object and its visual characteristics.
    /// </summary>
    public class PathIconSource : IconSource
    {
        /// <summary>
        /// Identifies the <see cref="AllowThemeInversion"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowThemeInversionProperty;

        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty;

        /// <summary>
        /// Identifies the <see cref="Fill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FillProperty;

        /// <summary>
        /// Identifies the <see cref="Stretch"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StretchProperty;

        /// <summary>
        /// Identifies the <see cref="Stroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty;

        /// <summary>
        /// Identifies the <see cref="StrokeThickness"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty;

        /// <summary>
        /// The private field used for the <see cref="AllowThemeInversion"/> property.
        /// This is a dependency property.
        /// </summary>
        private static readonly DependencyProperty<PathIconSource, bool> _allowThemeInversion;

        /// <summary>
        /// The private field used for the <see cref="Data"/> property.
        /// This is a dependency property.
        /// </summary>
        private static readonly DependencyProperty<PathIconSource, Geometry> _data;

        /// <summary>
        /// The private field used for the <see cref="Fill"/> property.
        /// This is a dependency property.
        /// </summary>
        private static readonly DependencyProperty<PathIconSource, Brush> _fill;

        /// <summary>
        /// The private field used for the <see cref="Stretch"/> property.
        /// This is a dependency property.
        /// </summary>
        private static readonly DependencyProperty<PathIconSource, Stretch> _stretch;

        /// <summary>
        /// The private field used for the <see cref="Stroke"/> property.
        /// This is a dependency property.
        /// </summary>
        private static readonly DependencyProperty<PathIconSource, Brush> _stroke;

        /// <summary>
        /// The private field used for the <see cref="StrokeThickness"/> property.
        /// This is a dependency property.
        /// </summary>
        private static readonly DependencyProperty<PathIconSource, double> _strokeThickness;

        /// <summary>
        /// Initializes static members of the <see cref="PathIconSource"/> class.
        /// </summary>
        static PathIconSource()
        {
            // Theme inversion is the only property given an explicit default, true. The other
            // properties keep whatever default the Initialise overload without a value gives them.
            _allowThemeInversion.Initialise("AllowThemeInversion", true, OnVisualPropertyChanged);
            // Each public identifier is read only after its private field has been initialised, so
            // the order inside each pair must stay as it is.
            AllowThemeInversionProperty = _allowThemeInversion.Property;

            // Every visual property shares one change handler, so any change invalidates the
            // cached icon resources.
            _data.Initialise("Data", OnVisualPropertyChanged);
            DataProperty = _data.Property;

            _fill.Initialise("Fill", OnVisualPropertyChanged);
            FillProperty = _fill.Property;

            _stretch.Initialise("Stretch", OnVisualPropertyChanged);
            StretchProperty = _stretch.Property;

            _stroke.Initialise("Stroke", OnVisualPropertyChanged);
            StrokeProperty = _stroke.Property;

            _strokeThickness.Initialise("StrokeThickness", OnVisualPropertyChanged);
            StrokeThicknessProperty = _strokeThickness.Property;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the image controls theme inversion.
        /// </summary>
        /// <value>
        /// <c>true</c> if the source should apply theme inversion; otherwise, <c>false</c>.
        /// </value>
        /// <seealso cref="AllowThemeInversionProperty"/>
        public bool AllowThemeInversion
        {
            get
            {
                return _allowThemeInversion.GetValue(this);
            }

            set
            {
                _allowThemeInversion.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the geometric data that should be conatained inside of the generated resource.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public Geometry Data
        {
            get
            {
                return _data.GetValue(this);
            }

            set
            {
                _data.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> used to paint the interior of the generated resource.
        /// </summary>
        /// <value>
        /// The fill brush.
        /// </value>
        public Brush Fill
        {
            get
            {
                return _fill.GetValue(this);
            }

            set
            {
                _fill.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the behaviour used when stretching the contents of the resource.
        /// </summary>
        /// <value>
        /// The stretch mode.
        /// </value>
        public Stretch Stretch
        {
            get
            {
                return _stretch.GetValue(this);
            }

            set
            {
                _stretch.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> that specifies how the outline of the generated resource is painted.
        /// </summary>
        /// <value>
        /// The stroke brush.
        /// </value>
        public Brush Stroke
        {
            get
            {
                return _stroke.GetValue(this);
            }

            set
            {
                _stroke.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the stroke line.
        /// </summary>
        /// <value>
        /// The width of the stroke line.
        /// </value>
        public double StrokeThickness
        {
            get
            {
                return _strokeThickness.GetValue(this);
            }

            set
            {
                _strokeThickness.SetValue(this, value);
            }
        }

        /// <summary>
        /// Gets the icon resource that this source represents.
        /// </summary>
        /// <param name="theme">
        /// The theme used to resolve the source.
        /// </param>
        /// <param name="size">
        /// The logical size of the resource that is requested.
        /// </param>
        /// <returns>
        /// The icon resource that this source represents.
        /// </returns>
        public override IconResource GetIconResource(BaseTheme theme, int size)
        {
            // A new resource is built on every call from the current property values, so a later
            // property change is not seen by resources that were handed out earlier.
            // InvalidateIconResources tells holders to request a fresh one.
            PathIconResource resource = null;
            // Without geometry there is nothing to draw, so null is returned instead of an empty
            // resource. Callers of GetIconResource must handle a null result.
            if (this.Data != null)
            {
                resource = new PathIconResource();
                // The geometry is shared by reference and is not frozen, unlike the brushes.
                resource.Data = this.Data;
                // Brushes are frozen before being handed to the resource, and this freezes the
                // caller's own instance, so after this call the brush assigned to Fill cannot be
                // modified. Freezing makes the brush read-only and usable from other threads,
                // which the shared resource may need.
                resource.Fill = EnsureFrozen(this.Fill);
                resource.Stretch = this.Stretch;
                resource.Stroke = EnsureFrozen(this.Stroke);
                // A StrokeThickness of zero draws no outline even when Stroke is set, and a null
                // Stroke leaves the shape unoutlined whatever the thickness.
                resource.StrokeThickness = this.StrokeThickness;
            }

            return resource;
        }

        /// <summary>
        /// Determines whether theme inversion is allowed.
        /// </summary>
        /// <returns>
        /// <c>true</c> if theme inversion is allowed; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsThemeInversionAllowed()
        {
            // The theme argument passed to GetIconResource has no effect on the result. Only this
            // flag tells the caller whether inversion may be applied.
            return this.AllowThemeInversion;
        }

        /// <summary>
        /// Freezes the specified brush if it isn't already frozen.
        /// </summary>
        /// <param name="brush">
        /// The brush to freeze.
        /// </param>
        /// <returns>
        /// The specified brush.
        /// </returns>
        private static Brush EnsureFrozen(Brush brush)
        {
            // A brush that is already frozen is left as it is. Calling Freeze on a brush that
            // cannot be frozen, for example one with bound or animated values, throws an
            // InvalidOperationException instead of returning.
            if (brush != null && !brush.IsFrozen)
            {
                brush.Freeze();
            }

            return brush;
        }

        /// <summary>
        /// Called when the value of one of the visual dependency properties has changed.
        /// </summary>
        /// <param name="source">
        /// The source object for which the value has changed.
        /// </param>
        private static void OnVisualPropertyChanged(DependencyObject source)
        {
            ((PathIconSource)source).InvalidateIconResources();
        }
    }
}
