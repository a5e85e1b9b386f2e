using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a object value to a Boolean and is used to determine whether the
    /// value is equal to a preconfigured parameter that is passed to this converter using
    /// the value assigned to the converter parameter. To make this work use the
    /// following XAML to set it up:
    /// 
    /// Converter="{StaticResource ObjectEqualityConverter}" ConverterParameter={Binding MagicObjectProperty}
    /// </summary>
    public class ObjectEqualityConverter : IValueConverter
    {
        #region Properties
        /// <summary>
        /// Determines whether value and parameter must be of the same type.
        /// </summary>
        public bool ValueAndParameterMustBeOfSameType { get; set; }
        #endregion

        #region IValueConverter Implementation

        /// <summary>
        /// Method to convert from a value to a boolean
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">
        /// Reference object to check that value is equal to. If value is equal, converter
        /// returns true. Otherwise, returns false.
        /// </param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two nulls share the null type and pass; a null on only one side throws.
            if (ValueAndParameterMustBeOfSameType)
            {
                if (parameter?.GetType() != value?.GetType())
                {
                    throw new ArgumentException("Parameter and value are not of the same type. They must have the same type!");
                }
            }
            // A null parameter gives null rather than false. Equality follows the parameter's
            // Equals, so a boxed int 1 against a boxed long 1 gives false.
            return parameter?.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or any non-bool value throws.
            if (!(value is bool))
            {
                throw new Exception("Only Bool values are allowed!");
            }
            if (ValueAndParameterMustBeOfSameType)
            {
                // The parameter's type must equal targetType exactly, so a null parameter or a
                // derived type throws.
                if (parameter?.GetType() != targetType)
                {
                    throw new ArgumentException("Parameter and target type must be the same!");
                }
            }

            if (!(bool)value)
            {
                // False gives UnsetValue, and true gives the parameter itself.
                return DependencyProperty.UnsetValue;
            }

            return parameter;
        }
        #endregion
    }
}
