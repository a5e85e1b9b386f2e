using System;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts a thickness to its negated value.
    /// </summary>
    public class NegativeThicknessConverter : ValueConverter<Thickness, Thickness>
    {
        #region Methods

        /// <summary>
        /// When overridden in a derived class, converts the value
        /// </summary>
        /// <param name="value">Thickness value to be converted to the negative value of the Thickness object</param>
        /// <param name="param"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        protected override Thickness Convert(Thickness value, Object param, System.Globalization.CultureInfo cultureInfo)
        {
            // Every side is negated, so (4, 2, 4, 2) becomes (-4, -2, -4, -2).
            return new Thickness(-value.Left, -value.Top, -value.Right, -value.Bottom);
        }

        /// <summary>
        /// When overridden in a derived class, converts the value
        /// </summary>
        /// <param name="value">Thickness value to be converted to the negative value of the Thickness object</param>
        /// <returns></returns>
        protected override Thickness ConvertBack(Thickness value)
        {
            // Negating twice restores the original, so converting back is the same operation as
            // converting.
            return Convert(value);
        }
        #endregion
    }
}
