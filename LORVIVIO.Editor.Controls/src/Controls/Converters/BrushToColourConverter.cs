using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a 'TextForeground' dependency property value to a colour object. This
    /// is used to create some capabilities on top of the controls own theme to provide
    /// the 'SmartTextBlock' capability of outputting 'Log Source' text which is always
    /// white regardless of the theme that has been selected.
    /// </summary>
    public sealed class BrushToColourConverter : ValueConverter<Brush, Color>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target type.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected override Color Convert(Brush value, object param, CultureInfo culture)
        {
            // A null brush gives Transparent.
            if (value == null)
            {
                return Colors.Transparent;
            }

            if (value is SolidColorBrush solid)
            {
                return solid.Color;
            }

            // A gradient gives the colour of its first stop in collection order, not the stop with
            // the lowest offset.
            if (value is GradientBrush gradient &&
                gradient.GradientStops != null)
            {
                if (gradient.GradientStops.Count > 0)
                {
                    return gradient.GradientStops[0].Color;
                }
                // A gradient with no stops also gives Transparent.
                return Colors.Transparent;
            }

            // ImageBrush, VisualBrush, DrawingBrush and other brush types all give Transparent.
            return Colors.Transparent;
        }

        /// <summary>
        /// Converts back from a Color to a SolidColorBrush.
        /// </summary>
        /// <param name="value">The colour that should be converted.</param>
        /// <param name="param">A converter parameter.</param>
        /// <param name="culture">Culture information to use when performing the operation.</param>
        /// <returns>The converted brush.</returns>
        protected override Brush ConvertBack(Color value, object param, CultureInfo culture)
        {
            // A new brush is made on each call, so a gradient source comes back as a single solid
            // colour.
            return new SolidColorBrush(value);
        }
        #endregion // Methods
    }
}
