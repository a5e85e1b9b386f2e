using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Provides a flexible base class for <see cref="IValueConverter"/> logic.
    /// </summary>
    /// <typeparam name="TSource">
    /// The source type that the input value should be.
    /// </typeparam>
    /// <typeparam name="TTarget">
    /// The target type.
    /// </typeparam>
    public abstract class ValueConverter<TSource, TTarget> : MarkupExtensionBase, IValueConverter
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether the source value's type is checked before it is
        /// converted. Unset values are never converted.
        /// </summary>
        protected virtual bool PerformConversionValidation
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Converts a source value to a value for the binding target.
        /// </summary>
        /// <param name="value">
        /// The value produced by the binding source.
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
        /// A converted value of TTarget.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!this.ValidateConvert(value, targetType))
            {
                return default(TTarget);
            }

            return this.Convert((TSource)value, parameter, culture);
        }

        /// <summary>
        /// Converts a binding target value back to the source value.
        /// </summary>
        /// <param name="value">
        /// The value that the binding target produces.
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
        /// The source value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!this.ValidateConvertBack(value, targetType))
            {
                return default(TSource);
            }

            return this.ConvertBack((TTarget)value, parameter, culture);
        }

        #region Resolved Convert Methods

        /// <summary>
        /// Converts a source value with no parameter and the current culture.
        /// </summary>
        /// <param name="value">
        /// The source value.
        /// </param>
        /// <returns>
        /// A converted value.
        /// </returns>
        public TTarget Convert(TSource value)
        {
            return this.Convert(value, null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// When overridden in a derived class, converts a source value to a value for the
        /// binding target.
        /// </summary>
        /// <param name="value">
        /// The source value.
        /// </param>
        /// <param name="param">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected virtual TTarget Convert(TSource value, object param, CultureInfo culture)
        {
            return this.ConvertOverride(value);
        }

        /// <summary>
        /// When overridden in a derived class, converts a source value that needs neither the
        /// parameter nor the culture.
        /// </summary>
        /// <param name="value">
        /// The source value.
        /// </param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected virtual TTarget ConvertOverride(TSource value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When overridden in a derived class, converts a binding target value back to the
        /// source value; by default hands on to <see cref="ConvertBack(TTarget)"/>.
        /// </summary>
        /// <param name="value">
        /// The target value.
        /// </param>
        /// <param name="param">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// The source value.
        /// </returns>
        protected virtual TSource ConvertBack(TTarget value, object param, CultureInfo culture)
        {
            return this.ConvertBack(value);
        }

        /// <summary>
        /// When overridden in a derived class, converts a binding target value back to the
        /// source value.
        /// </summary>
        /// <param name="value">
        /// The target value.
        /// </param>
        /// <returns>
        /// The source value.
        /// </returns>
        protected virtual TSource ConvertBack(TTarget value)
        {
            throw new NotSupportedException();
        }

        #endregion Resolved Convert Methods

        #region Validation

        /// <summary>
        /// Validates the value passed into Convert. An unset value gives false; a value of the
        /// wrong type throws.
        /// </summary>
        /// <param name="value">
        /// The binding value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <returns>
        /// True if the value can be converted, otherwise false.
        /// </returns>
        protected virtual bool ValidateConvert(object value, Type targetType)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                return false;
            }

            if (this.PerformConversionValidation && !CheckValue<TSource>(value))
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueType",
                        typeof(TSource).Name));
            }

            return true;
        }

        /// <summary>
        /// Validates the value passed into ConvertBack. A value of the wrong type throws.
        /// </summary>
        /// <param name="value">
        /// The target value.
        /// </param>
        /// <param name="targetType">
        /// The type to convert to.
        /// </param>
        /// <returns>
        /// True if the value can be converted back, otherwise false.
        /// </returns>
        protected virtual bool ValidateConvertBack(object value, Type targetType)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                return false;
            }

            if (!CheckValue<TTarget>(value))
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueType",
                        typeof(TTarget).Name));
            }

            return true;
        }

        /// <summary>
        /// Null counts as valid for reference and nullable types and as invalid for
        /// non-nullable value types.
        /// </summary>
        private static bool CheckValue<T>(object value)
        {
            if (!(value is T))
            {
                if (value != null || (typeof(T).IsValueType && Nullable.GetUnderlyingType(typeof(T)) == null))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion Validation
        #endregion Methods
    }
}
