using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a 'TextForeground' dependency property value to a SolidColourBrush 
    /// object.
    /// </summary>
    public sealed class BrushToSolidColourConverter : ValueConverter<Brush, SolidColorBrush>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target type.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected override SolidColorBrush Convert(Brush value, object param, CultureInfo culture)
        {
            if (value == null)
            {
                // Brushes.Transparent is a shared frozen instance.
                return Brushes.Transparent;
            }

            if (value is SolidColorBrush solid)
            {
                // The same instance is returned, not a copy.
                return solid;
            }

            if (value is GradientBrush gradient && 
                gradient.GradientStops != null)
            {
                if (gradient.GradientStops.Count > 0)
                {
                    // The first stop in collection order supplies the colour.
                    return new SolidColorBrush(gradient.GradientStops[0].Color);
                }
                return Brushes.Transparent;
            }

            // Unlike BrushToColourConverter, other brush types throw instead of giving
            // Transparent.
            throw new System.NotSupportedException("Not supported brush specified.");
        }
        #endregion // Methods
    }
}
