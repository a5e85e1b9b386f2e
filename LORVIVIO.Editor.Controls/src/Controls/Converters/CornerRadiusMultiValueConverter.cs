namespace LORVIVIO.Editor.Controls.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using LORVIVIO.Editor.Controls.Resources;

    /// <summary>
    /// Converts from a multiple objects into a corner radius object.
    /// </summary>
    public class CornerRadiusMultiValueConverter : MultiValueConverter<object, CornerRadius>
    {
        /// <summary>
        /// Converts the specified values' value to the type that is used by the binding target
        /// property.
        /// </summary>
        /// <param name="values">
        /// The array of values that are generated from the source binding.
        /// </param>
        /// <param name="param">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture information to use in this converter.
        /// </param>
        /// <returns>
        /// A corner radius built from either one uniform value or four separate values.
        /// </returns>
        protected override CornerRadius Convert(object[] values, object param, CultureInfo culture)
        {
            // Every value is converted to double before the count is checked, so a value that
            // cannot be converted throws before the 1-or-4 rule applies.
            IList<double> valuesCasted = values.Select(x => System.Convert.ToDouble(x)).ToList();
            switch (values.Length)
            {
                case 1:
                    return new CornerRadius(valuesCasted[0]);
                // With four values the order is top left, top right, bottom right, bottom left,
                // which follows the CornerRadius constructor.
                case 4:
                    return new CornerRadius(valuesCasted[0], valuesCasted[1], valuesCasted[2], valuesCasted[3]);
                default:
                    throw new Exception($"Must specify 1 or 4 values for the {nameof(CornerRadiusMultiValueConverter)}.");
            }
        }
    }
}
