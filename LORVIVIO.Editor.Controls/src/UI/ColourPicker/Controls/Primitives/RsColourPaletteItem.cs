/*
 * A list box item that stands for one palette colour. Setting Colour rebuilds the read-only Brush:
 * a solid brush when the colour is opaque, or a vertical gradient from its opaque form to the
 * translucent colour when HasTransparency reports true. It then recoerces Visibility. Visibility
 * coercion collapses translucent items whenever RsColourPalette's ShowAlpha value on the item is
 * false, and a ShowAlpha change on the item recoerces it as well. The static constructor registers
 * both properties and these overrides, and copies each wrapper's identifier into the public
 * fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Media;

namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    public class RsColourPaletteItem
        : ListBoxItem
    {
        #region Properties
        /// <summary>
        /// The identifier for the <see cref="Brush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty BrushProperty;

        /// <summary>
        /// The identifier for the <see cref="Colour"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ColourProperty;

        /// <summary>
        /// Typed wrapper behind BrushProperty, registered read-only so only the private Brush
        /// setter can write it.
        /// </summary>
        private static readonly DependencyProperty<RsColourPaletteItem, Brush> _brush;
        
        private static readonly DependencyProperty<RsColourPaletteItem, Color> _colour;
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initialises static members of the <see cref="RsColourPaletteItem"/> class.
        /// </summary>
        static RsColourPaletteItem()
        {
            // The default Colour is black, which matches the default Brush of Brushes.Black, so an
            // item that is never given a colour still paints in its own colour.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _colour,
                "Colour",
                Colors.Black,
                OnColourChanged);
            ColourProperty = _colour.Property;

            DependencyPropertyInitialiseExtensions.Initialise(
                ref _brush,
                "Brush",
                Brushes.Black,
                PropertyOptions.ReadOnly);
            BrushProperty = _brush.Property;

            // Visibility is computed from ShowAlpha and Colour for this type only; other
            // ListBoxItems keep the normal behaviour.
            UIElement.VisibilityProperty.OverrideMetadata<RsColourPaletteItem, Visibility>(
                OnCoerceVisibility);
            // Without this override, toggling ShowAlpha would not hide or show translucent items
            // that already exist.
            RsColourPalette.ShowAlphaProperty.OverrideMetadata<RsColourPaletteItem>(
                OnShowAlphaChanged);
            DefaultStyleKeyProperty.OverrideDefaultValue<RsColourPaletteItem>();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsColourPaletteItem"/> class.
        /// </summary>
        public RsColourPaletteItem()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="RsColourPaletteItem"/> class.
        /// </summary>
        public RsColourPaletteItem(Color colour)
        {
            // Assigning through the dependency property runs OnColourChanged, so Brush and
            // Visibility are set up by the time construction ends.
            Colour = colour;
        }
        #endregion Constructors

        #region Properties
        public Brush Brush
        {
            get { return _brush.GetValue(this); }
            private set { _brush.SetValue(this, value); }
        }

        public Color Colour
        {
            get { return _colour.GetValue(this); }
            set { _colour.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// baseValue is ignored, so any Visibility set directly on the item is replaced: the result
        /// is Collapsed only when alpha is hidden and the colour has transparency, and Visible
        /// otherwise.
        /// </summary>
        private static Visibility OnCoerceVisibility(DependencyObject source, Visibility baseValue)
        {
            bool isAlphaShown = RsColourPalette.GetShowAlpha(source);
            RsColourPaletteItem item = (RsColourPaletteItem)source;
            if (!isAlphaShown && item.Colour.HasTransparency())
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        private static void OnColourChanged(DependencyObject source, Color oldValue, Color newValue)
        {
            RsColourPaletteItem item = (RsColourPaletteItem)source;
            Color colour = newValue;
            Brush brush;
            if (colour.HasTransparency())
            {
                // FromRgb gives full alpha, so the top of the swatch shows the solid colour. The
                // gradient fades to the real colour by three quarters of the height and holds it
                // to the bottom; for example, alpha 128 fades to half-transparent.
                Color opaqueColour = Color.FromRgb(colour.R, colour.G, colour.B);
                brush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(0, 1),
                    GradientStops =
                    {
                        new GradientStop(opaqueColour, 0),
                        new GradientStop(colour, 0.75),
                        new GradientStop(colour, 1)
                    }
                };
            }
            else
            {
                brush = new SolidColorBrush(colour);
            }

            item.Brush = brush;
            // Visibility depends on the colour, so it has to be re-evaluated after each colour
            // change.
            item.CoerceValue(UIElement.VisibilityProperty);
        }

        private static void OnShowAlphaChanged(DependencyObject source)
        {
            source.CoerceValue(UIElement.VisibilityProperty);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives.RsColourPaletteItem
}
