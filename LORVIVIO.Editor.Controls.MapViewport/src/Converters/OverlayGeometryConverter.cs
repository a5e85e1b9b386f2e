/*
 * Multi-value converter that takes an element size, a base and an exponent, and returns size ×
 * base^exponent.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LORVIVIO.Editor;

namespace LORVIVIO.Editor.Controls.MapViewport.Converters
{
    public class OverlayGeometryConverter : IMultiValueConverter
    {
        #region Methods
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                throw new SmartArgumentNullException(() => values);
            }

            // Exactly three values are required, and each must box a double or the casts throw.
            // For example, 8, 2 and -1 give 8 × 0.5 = 4.
            if (values.Length != 3)
            {
                throw new ArgumentException("values");
            }

            double elementSize = (double)values[0];
            double scaleFactorBase = (double)values[1];
            double scaleExponent = (double)values[2];
            return elementSize * (Math.Pow(scaleFactorBase, scaleExponent));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotSupportedException();
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.MapViewport.Converters.OverlayGeometryConverter
} // LORVIVIO.Editor.Controls.MapViewport.Converters
