using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Adds AddValue on Convert and subtracts it on ConvertBack. The result keeps the boxed numeric
    /// type of the input, and targetType is not consulted.
    /// </summary>
    public class AddConverter : IValueConverter
    {
        #region Properties
        public double AddValue { get; set; }
        #endregion

        #region Private methods
        /// <summary>
        /// Integer types truncate toward zero after the addition: int 5 with AddValue 1.7 gives 6,
        /// and ConvertBack of 6 gives 4 because 4.3 truncates.
        /// </summary>
        private object Add(object value, double add)
        {
            switch (value)
            {
                case double d: return d + add;
                case float f: return (float)(f + add);
                case int i: return (int)(i + add);
                case long l: return (long)(l + add);
                case short sh: return (short)(sh + add);
                // Null, decimal, byte, string and every other type give double 0.0.
                default: return 0.0;
            }
        }
        #endregion

        #region IValueConverter Implementation
        /// <summary>
        /// Adds value to AddValue and returns it back in the type of the value.
        /// </summary>
        /// <param name="value">A value want to modify.</param>
        /// <param name="targetType">Type wanted to the value be returned.</param>
        /// <param name="parameter">Additional parameters.</param>
        /// <param name="culture"></param>
        /// <returns>New value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Add(value, this.AddValue);
        }

        /// <summary>
        /// Subtract value from AddValue and returns it back.
        /// </summary>
        /// <param name="value">A value want to modify.</param>
        /// <param name="targetType">Type wanted to the value be returned.</param>
        /// <param name="parameter">Additional parameters.</param>
        /// <param name="culture"></param>
        /// <returns>New value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Add(value, -this.AddValue);
        }
        #endregion // IValueConverter Implementation
    } // LORVIVIO.Editor.Controls.Converters.AddConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
