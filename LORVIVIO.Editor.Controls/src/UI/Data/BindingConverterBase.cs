using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a base value converter.
    /// </summary>
    public abstract class BindingConverterBase : MarkupExtension, IValueConverter
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BindingConverterBase"/> class.
        /// </summary>
        protected BindingConverterBase()
        {
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Converts the value using the described methodology.
        /// </summary>
        /// <param name="value">
        /// The value that has been bound to the target.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // When the check fails, the input is passed through unchanged, whatever the target
            // type. This differs from BindingConverter, which throws.
            if (!this.CanConvert(value, targetType))
            {
                // Returning the raw value lets the binding engine try its own conversion or report
                // an error.
                return value;
            }

            return this.ConvertOverride(value, parameter, culture);
        }

        /// <summary>
        /// Converts back the value using the described methodology.
        /// </summary>
        /// <param name="value">
        /// The value that is produced by the binding target.
        /// </param>
        /// <param name="targetType">
        /// The type to convert to.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // ConvertBack passes the value through in the same way when CanConvertBack refuses it.
            if (!this.CanConvertBack(value, targetType))
            {
                return value;
            }

            return this.ConvertBackOverride(value, parameter, culture);
        }

        /// <summary>
        /// When implemented in a derived class, returns an object that is provided as the value of
        /// the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">
        /// A service provider helper that can provide services for the markup extension.
        /// </param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each use in XAML creates a separate instance, so the properties set on one use do
            // not affect another.
            return this;
        }

        /// <summary>
        /// Returns a value indicating whether this converter can convert the supplied target string.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted back.
        /// </param>
        /// <param name="targetType">
        /// The type that the value to convert.
        /// </param>
        /// <returns>
        /// True if this converter can convert the supplied value to a target string; otherwise,
        /// false.
        /// </returns>
        protected virtual bool CanConvert(object value, Type targetType)
        {
            // By default every value and target is accepted, so ConvertOverride sees all input,
            // including null.
            return true;
        }

        /// <summary>
        /// Returns a value indicating whether this converter can convert the supplied target string.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted back.
        /// </param>
        /// <param name="targetType">
        /// The type that the value to convert.
        /// </param>
        /// <returns>
        /// True if this converter can convert the supplied value to a target string; otherwise,
        /// false.
        /// </returns>
        protected virtual bool CanConvertBack(object value, Type targetType)
        {
            return true;
        }

        /// <summary>
        /// When overridden in a derived class, converts back the supplied value to the
        /// <see cref="object"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameter.
        /// </returns>
        protected virtual object ConvertBackOverride(object value)
        {
            // The default is no reverse conversion. A two-way binding needs an override of one of
            // these overloads.
            throw new NotSupportedException();
        }

        /// <summary>
        /// When overridden in a derived class, converts back the supplied value to the
        /// <see cref="object"/> representation with the specified parameters provided.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <param name="parameter">
        /// The parameters to use when converting.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameters.
        /// </returns>
        protected virtual object ConvertBackOverride(object value, object parameter)
        {
            return ConvertBackOverride(value);
        }

        /// <summary>
        /// When overridden in a derived class, converts back the supplied value to the
        /// <see cref="object"/> representation with the specified parameter and culture provided.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <param name="parameter">
        /// The parameters to use when converting.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameters.
        /// </returns>
        protected virtual object ConvertBackOverride(
            object value,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            return ConvertBackOverride(value, parameter);
        }

        /// <summary>
        /// When overridden in a derived class, converts the supplied value to the
        /// <see cref="object"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameter.
        /// </returns>
        protected virtual object ConvertOverride(object value)
        {
            // At least one ConvertOverride overload must be overridden. Otherwise every Convert
            // call throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// When overridden in a derived class, converts the supplied value to the
        /// <see cref="object"/> representation with the specified parameters provided.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <param name="parameter">
        /// The parameters to use when converting.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameters.
        /// </returns>
        protected virtual object ConvertOverride(object value, object parameter)
        {
            return ConvertOverride(value);
        }

        /// <summary>
        /// When overridden in a derived class, converts the supplied value to the
        /// <see cref="object"/> representation with the specified parameter and culture provided.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <param name="parameter">
        /// The parameters to use when converting.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// The value converted from the provided parameters.
        /// </returns>
        protected virtual object ConvertOverride(
            object value,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            return ConvertOverride(value, parameter);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.BindingConverterBase {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
