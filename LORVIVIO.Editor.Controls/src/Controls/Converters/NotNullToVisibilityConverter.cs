using System;
using System.Globalization;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from an object to a Visibility depending on whether the object is null.
    /// </summary>
    public class NotNullToVisibilityConverter : ValueConverter<Object, Visibility>
    {
        #region Properties
        /// <summary>
        /// Gets or sets the visibility returned when the value is not null.
        /// </summary>
        public Visibility VisibilityWhenNotNull { get; set; }

        /// <summary>
        /// Gets or sets the visibility returned when the value is null.
        /// </summary>
        public Visibility VisibilityWhenNull { get; set; } = Visibility.Collapsed;
        #endregion // Properties

        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target
        /// type.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected override Visibility Convert(Object value, Object param, CultureInfo culture)
        {
            // With the defaults a non-null value is Visible, the default of Visibility, and null
            // is Collapsed. Boxed 0 or false are non-null and count as present.
            if (value == null)
            {
                return VisibilityWhenNull;
            }

            return VisibilityWhenNotNull;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.Converters.NotNullToVisibilityConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
