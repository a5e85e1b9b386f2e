using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Represents the resize grip for a <see cref="RsSplitterStackPanel"/>.
    /// </summary>
    public class RsSplitterStackPanelGrip : Thumb
    {
        #region Fields
        /// <summary>
        /// Identifies the
        /// <see cref="Graphic"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GraphicProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="HideThumbMarks"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HideThumbMarksProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="Orientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="PreviewStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PreviewStyleProperty;

        /// <summary>
        /// Identifies the
        /// <see cref="ThumbMarkFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ThumbMarkFillProperty;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="Graphic"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSplitterStackPanelGrip, Brush> _graphic;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="HideThumbMarks"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSplitterStackPanelGrip, bool> _hideThumbMarks;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="Orientation"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSplitterStackPanelGrip, Orientation> _orientation;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="PreviewStyle"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSplitterStackPanelGrip, Style> _previewStyle;

        /// <summary>
        /// Provides access to the <see cref="System.Windows.DependencyProperty"/> for the
        /// <see cref="ThumbMarkFill"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsSplitterStackPanelGrip, Brush> _thumbMarkFill;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsSplitterStackPanelGrip"/> class.
        /// </summary>
        static RsSplitterStackPanelGrip()
        {
            // Graphic is read-only because it is built from Orientation and ThumbMarkFill, never
            // assigned by callers.
            _graphic.Initialise(nameof(Graphic), PropertyOptions.ReadOnly);
            GraphicProperty = _graphic.Property;

            _hideThumbMarks.Initialise(nameof(HideThumbMarks), false);
            HideThumbMarksProperty = _hideThumbMarks.Property;

            // Orientation and ThumbMarkFill share one callback, so a change to either rebuilds the
            // Graphic brush.
            _orientation.Initialise(
                nameof(Orientation),
                Orientation.Vertical,
                OnGraphicInputPropertyChanged);
            OrientationProperty = _orientation.Property;

            _previewStyle.Initialise(nameof(PreviewStyle));
            PreviewStyleProperty = _previewStyle.Property;

            // With no default fill the callback does not run until ThumbMarkFill is first set, so
            // Graphic stays null until then.
            _thumbMarkFill.Initialise(
                nameof(ThumbMarkFill),
                OnGraphicInputPropertyChanged);
            ThumbMarkFillProperty = _thumbMarkFill.Property;

            // Points the default style key at this type so the grip picks up its own theme style
            // rather than the Thumb style.
            DefaultStyleKeyProperty.OverrideDefaultValue<RsSplitterStackPanelGrip>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsSplitterStackPanelGrip"/> class.
        /// </summary>
        public RsSplitterStackPanelGrip()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the brush that is used to display the thumb's grips.
        /// </summary>
        public Brush Graphic
        {
            get { return _graphic.GetValue(this); }
            private set { _graphic.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the grip should display the little dot grips.
        /// </summary>
        public bool HideThumbMarks
        {
            get { return _hideThumbMarks.GetValue(this); }
            set { _hideThumbMarks.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the orientation of this grip.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation.GetValue(this); }
            set { _orientation.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the style to apply to the preview content.
        /// </summary>
        public Style PreviewStyle
        {
            get { return _previewStyle.GetValue(this); }
            set { _previewStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the fill brush for the thumb marks.
        /// </summary>
        public Brush ThumbMarkFill
        {
            get { return _thumbMarkFill.GetValue(this); }
            set { _thumbMarkFill.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Called whenever for when the inputs that determine the overall look for the
        /// graphic brush have been changed.
        /// </summary>
        /// <param name="source">
        /// The source <see cref="DependencyObject"/> where the inputs changed.
        /// </param>
        private static void OnGraphicInputPropertyChanged(DependencyObject source)
        {
            ((RsSplitterStackPanelGrip)source).OnGraphicInputPropertyChanged();
        }

        /// <summary>
        /// Gets the viewport rectangle based on the current orientation.
        /// </summary>
        /// <returns>
        /// The viewport rectangle based on the current orientation.
        /// </returns>
        private Rect GetGraphicViewport()
        {
            // The tile is 8 units along the grip and 4 across, so a horizontal grip repeats its
            // dots every 8 units along its width and a vertical one every 8 units down its height.
            if (this.Orientation == Orientation.Horizontal)
            {
                return new Rect(new Size(8, 4));
            }

            return new Rect(new Size(4, 8));
        }

        /// <summary>
        /// Called whenever for when the inputs that determine the overall look for the
        /// graphic brush have been changed.
        /// </summary>
        private void OnGraphicInputPropertyChanged()
        {
            // A fresh brush is built on every change instead of editing the old one. Each tile
            // draws one dot of radius 2, which is 4 units across and fills the short side of the
            // tile.
            this.Graphic = new DrawingBrush()
            {
                TileMode = TileMode.Tile,
                Stretch = Stretch.None,
                Viewport = this.GetGraphicViewport(),
                ViewportUnits = BrushMappingMode.Absolute,
                Drawing = new GeometryDrawing()
                {
                    Brush = this.ThumbMarkFill,
                    Geometry = new EllipseGeometry()
                    {
                        RadiusX = 2,
                        RadiusY = 2
                    }
                }
            };
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsSplitterStackPanelGrip {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
