using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Diagnostics;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Provides a flexible base class for <see cref="IMultiValueConverter"/> logic.
    /// </summary>
    /// <typeparam name="TSource1">
    /// The type of the first converter parameter.
    /// </typeparam>
    /// <typeparam name="TSource2">
    /// The type of the second converter parameter.
    /// </typeparam>
    /// <typeparam name="TSource3">
    /// The type of the third converter parameter.
    /// </typeparam>
    /// <typeparam name="TSource4">
    /// The type of the fourth converter parameter.
    /// </typeparam>
    /// <typeparam name="TSource5">
    /// The type of the fifth converter parameter.
    /// </typeparam>
    /// <typeparam name="TTarget">
    /// The target type.
    /// </typeparam>
    public abstract class ValueConverter<TSource1, TSource2, TSource3, TSource4, TSource5, TTarget>
        : MarkupExtensionBase, IMultiValueConverter
    {
        #region Fields

        /// <summary>
        /// This is resolved once per closed generic type. It holds the value that WPF binds to
        /// items whose container has been detached, and it is null when the field is not found.
        /// </summary>
        private static readonly object _disconnectedItem = CreateDisconnectedItemReference();

        #endregion Fields

        #region Methods

        /// <summary>
        /// Converts source values to a value for the binding target.
        /// </summary>
        /// <param name="values">
        /// The array of values that are generated from the source binding.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture information to use in this converter.
        /// </param>
        /// <returns>
        /// A converted value of TTarget.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert, ValidateConvert and the cast below all index values directly, so a null
            // array throws here first.
            if (values == null)
            {
                throw new SmartArgumentNullException(() => values);
            }

            if (!this.ValidateConvert(values, targetType))
            {
                // A not-ready binding gives default(TTarget) instead of throwing, which keeps the
                // target quiet while a source is unset or detached.
                return default(TTarget);
            }

            // These casts are safe only because ValidateConvert has already confirmed the count
            // and each item's type. A null is allowed only for reference and nullable types.
            TSource1 valueCasted1 = (TSource1)values[0];
            TSource2 valueCasted2 = (TSource2)values[1];
            TSource3 valueCasted3 = (TSource3)values[2];
            TSource4 valueCasted4 = (TSource4)values[3];
            TSource5 valueCasted5 = (TSource5)values[4];
            return Convert(valueCasted1, valueCasted2, valueCasted3, valueCasted4, valueCasted5, parameter, culture);
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">
        /// The value that the binding target produces.
        /// </param>
        /// <param name="targetTypes">
        /// The array of types to convert to. The array length indicates the number and types of
        /// values that are suggested for the method to return.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture information to use in this converter.
        /// </param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source
        /// values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // In the base class this check returns true or throws; the five-copy fallback is
            // reached only when an override returns false.
            if (!ValidateConvertBack(value, targetTypes))
            {
                return new object[]
                {
                    value,
                    value,
                    value,
                    value,
                    value
                };
            }

            return ConvertBack((TTarget)value, parameter, culture);
        }
        #region Resolved Convert Methods

        /// <summary>
        /// Converts source values to a value for the binding target.
        /// </summary>
        /// <param name="value1">
        /// The first value that was generated by the source binding.
        /// </param>
        /// <param name="value2">
        /// The second value that was generated by the source binding.
        /// </param>
        /// <param name="value3">
        /// The third value that was generated by the source binding.
        /// </param>
        /// <param name="value4">
        /// The fourth value that was generated by the source binding.
        /// </param>
        /// <param name="value5">
        /// The fifth value that was generated by the source binding.
        /// </param>
        /// <param name="param">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture information to use in this converter.
        /// </param>
        /// <returns>
        /// A converted value.
        /// </returns>
        protected virtual TTarget Convert(TSource1 value1, TSource2 value2, TSource3 value3, TSource4 value4, TSource5 value5, object param, CultureInfo culture)
        {
            // Subclasses must override this; the base throws on conversion.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">
        /// The value that the binding target produces.
        /// </param>
        /// <param name="param">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture information to use in this converter.
        /// </param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source
        /// values.
        /// </returns>
        protected virtual object[] ConvertBack(TTarget value, object param, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion Resolved Convert Methods

        #region Validation
        /// <summary>
        /// Validates the arguments passed into Convert.
        /// </summary>
        /// <param name="values">
        /// The binding values.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <returns>
        /// True if the arguments are valid, otherwise false.
        /// </returns>
        protected virtual bool ValidateConvert(object[] values, Type targetType)
        {
            if (values == null)
            {
                throw new SmartArgumentNullException(() => values);
            }

            // Extra values beyond five are allowed and ignored. Fewer than five throws instead of
            // returning a default.
            if (values.Length < 5)
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueLength",
                        typeof(TTarget).Name));
            }

            // if the binding values have not been initialized yet, they are returned as "UnsetValue".
            // so don't attempt to convert, otherwise we'll get an invalid cast exception
            // not for the disconnected item
            for (int i = 0; i < values.Length; ++i)
            {
                object itemI = values[i];
                // UnsetValue is checked before the type checks, because it would otherwise fail
                // them and throw during normal binding setup.
                if (itemI == DependencyProperty.UnsetValue)
                {
                    return false;
                }

                // A detached item gives false instead of an exception. When the field cannot be
                // resolved, this check is skipped.
                if (_disconnectedItem != null && itemI == _disconnectedItem)
                {
                    return false;
                }
            }

            if (!CheckValue<TSource1>(values[0]))
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueItemType",
                        "first",
                        typeof(TSource1).Name));
            }

            if (!CheckValue<TSource2>(values[1]))
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueItemType",
                        "second",
                        typeof(TSource2).Name));
            }

            if (!CheckValue<TSource3>(values[2]))
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueItemType",
                        "third",
                        typeof(TSource3).Name));
            }

            if (!CheckValue<TSource4>(values[3]))
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueItemType",
                        "fourth",
                        typeof(TSource4).Name));
            }

            if (!CheckValue<TSource5>(values[4]))
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueItemType",
                        "fifth",
                        typeof(TSource5).Name));
            }
            return true;
        }

        /// <summary>
        /// Validates the arguments passed into ConvertBack.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetTypes">
        /// The target types.
        /// </param>
        /// <returns>
        /// True if the arguments are valid, otherwise false.
        /// </returns>
        protected virtual bool ValidateConvertBack(object value, Type[] targetTypes)
        {
            if (targetTypes == null)
            {
                throw new SmartArgumentNullException(() => targetTypes);
            }

            // Unlike Convert, which accepts five or more values, ConvertBack requires exactly five
            // target types.
            if (targetTypes.Length != 5)
            {
                throw new InvalidOperationException(
                    ErrorStringTable.GetString(
                        "InvalidValueLength",
                        typeof(TTarget).Name));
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
        /// Null counts as valid for reference and nullable types, where "is T" is false but a cast
        /// of null succeeds. It counts as invalid for non-nullable value types, where unboxing null
        /// throws.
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

        private static object CreateDisconnectedItemReference()
        {
            Type expressionType = typeof(BindingExpressionBase);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            // This reads a non-public static field by name through reflection; when the field is
            // not present, the disconnected-item check is turned off rather than failing.
            FieldInfo f = expressionType.GetField("DisconnectedItem", flags);
            if (f == null)
            {
                return null;
            }

            return f.GetValue(null);
        }

        #endregion Validation
        #endregion Methods
    }
}
