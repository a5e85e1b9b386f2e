using System;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a boolean to a Visibility in an inverted way (ie, true becomes
    /// Visibility.Collapsed)
    /// </summary>
    public class InvertedBooleanToVisibilityConverter : ValueConverter<Boolean, Visibility>
    {
        #region Methods

        /// <summary>
        /// Method to convert from a value to a Visibility
        /// </summary>
        /// <param name="value"></param>
        /// <param name="param">A Visibility value to use in place of Visibility.Collapsed</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        protected override Visibility Convert(Boolean value, Object param,
            System.Globalization.CultureInfo culture)
        {
            Visibility c = Visibility.Collapsed;
            Visibility p;
            // A Visibility parameter, such as Hidden to keep the layout space, replaces Collapsed
            // for true. A plain ConverterParameter="Hidden" in XAML arrives as a string and is
            // ignored.
            if (param is Visibility)
            {
                p = (Visibility)param;
                c = p;
            }
            // False is always Visible.
            return value ? c : Visibility.Visible;
        }

        /// <summary>
        /// Method to convert back to a boolean from a visibility (Converse of value from
        /// <see cref="Convert(bool, object, System.Globalization.CultureInfo)"/>)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="param"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        protected override Boolean ConvertBack(Visibility value, Object param,
            System.Globalization.CultureInfo culture)
        {
            // Both Hidden and Collapsed map back to true, whatever parameter was used.
            return (Visibility)value != Visibility.Visible;
        }
        #endregion // Methods

    } // LORVIVIO.Editor.Controls.Converters.InvertedBooleanToVisibilityConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
