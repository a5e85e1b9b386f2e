namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Represents a value converter that emulates logical bitwise 'and' operation between
    /// multiple input Boolean values.
    /// </summary>
    public class LogicalAndConverter : MultiValueConverter<bool, bool>
    {
        /// <summary>
        /// When overridden in a derived class, converts source values to a value for the
        /// binding target. The data binding engine calls this method when it propagates the
        /// values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">Array of boolean values to use in the conversion.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>All supplied values and'ed together.</returns>
        protected override bool Convert(bool[] values, object param, System.Globalization.CultureInfo culture)
        {
            // Stops at the first false; an empty array gives true.
            foreach (var value in values)
            {
                if (value == false)
                    return false;
            }

            return true;
        }
    }
}
