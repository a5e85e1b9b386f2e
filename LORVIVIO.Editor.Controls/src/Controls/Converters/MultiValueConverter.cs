using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Reflection;
using LORVIVIO.Editor.Controls.Resources;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Provides a base class for all multi value converters that don't negate the condition
    /// from the source to the target.
    /// </summary>
    /// <typeparam name="TSource">The source type that this input value should be.</typeparam>
    /// <typeparam name="TTarget">The target type that this output value should be.</typeparam>
    public abstract class MultiValueConverter<TSource, TTarget> : MarkupExtensionBase, IMultiValueConverter
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="LORVIVIO.Editor.Controls.Converters.MultiValueConverter{TSource,TTarget}"/> class.
        /// </summary>
        protected MultiValueConverter()
        {
        }
        #endregion // Constructors

        #region IMultiValueConverter Implementation
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine
        /// calls this method when it propagates the values from source bindings to the
        /// binding target.
        /// </summary>
        /// <param name="values">
        /// The array of values that the source bindings in the System.Windows.Data.MultiBinding
        /// produces. The value System.Windows.DependencyProperty.UnsetValue indicates that
        /// the source binding has no value to provide for conversion.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value</returns>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Debug.Fail only acts in DEBUG builds; elsewhere a null array silently gives
            // default(TTarget).
            if (values == null)
            {
                Debug.Fail("And invalid array was passed to the converter, maybe allow defaults here.");
                return default(TTarget);
            }

            // ValidateConvert either returns false, giving default(TTarget) without calling the
            // derived Convert, or throws on a value of the wrong type.
            if (!this.ValidateConvert(values, targetType))
            {
                // Have to return default here, not DependencyProperty.UnsetValue,
                // Because we're dealing with anything and everything.
                // (e.g. don't return DependencyProperty.UnsetValue for null CommandParameters
                // as this will prevent any binding actually happening."
                return default(TTarget);
            }

            // Validation guarantees each element is a TSource, or null for a reference-type
            // TSource, so these casts do not fail. No numeric widening happens: a boxed int given
            // to a double converter is rejected during validation.
            List<TSource> options = new List<TSource>();
            foreach (object element in values)
            {
                options.Add((TSource)element);
            }

            return Convert(options.ToArray(), parameter, culture);
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">
        /// The value that the binding target produces.
        /// </param>
        /// <param name="targetTypes">
        /// The array of types to convert to. The array length indicates the number and types
        /// of values that are suggested for the method to return.
        /// </param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the
        /// source values.
        /// </returns>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The base check only throws or passes, so this branch runs only when a derived class
            // overrides it.
            if (!ValidateConvertBack(value, targetTypes))
            {
                return new object[] { value, value, value };
            }

            // value must already be a TTarget for the cast to succeed.
            return ConvertBack((TTarget)value, parameter, culture);
        }
        #endregion // IMultiValueConverter Implementation

        #region Virtual Methods
        /// <summary>
        /// When overridden in a derived class, converts source values to a value for the
        /// binding target. The data binding engine calls this method when it propagates the
        /// values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the
        /// System.Windows.Data.MultiBinding produces. The value System.Windows.DependencyProperty.UnsetValue
        /// indicates that the source binding has no value to provide for conversion.
        /// </param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected virtual TTarget Convert(TSource[] values, object param, CultureInfo culture)
        {
            // The defaults throw NotSupportedException, so a subclass that overrides only Convert
            // works one way and throws if a two-way binding converts back.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// When overridden in a derived class, converts a binding target value to the
        /// source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the
        /// source values.
        /// </returns>
        protected virtual object[] ConvertBack(TTarget value, object param, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Checks to see whether all of the values in the values array are the correct type.
        /// Also warns the user if any of the values have not been set or are still providing
        /// the disconnected item instead of a real value.
        /// </summary>
        /// <param name="values">
        /// All of the values that have been passed to the converter.
        /// </param>
        /// <param name="targetType">
        /// The type that this converter should be converting to.
        /// </param>
        /// <returns>
        /// True if all the checks passed on the data that was passed to the converter,
        /// otherwise false.
        /// </returns>
        protected virtual bool ValidateConvert(object[] values, System.Type targetType)
        {
            if (values == null)
            {
                throw new SmartArgumentNullException(() => values);
            }

            // Elements are checked in order, so a wrong type at index 0 throws even when a later
            // element is unset.
            for (int n = 0; n < values.Length; ++n)
            {
                object value = values[n];
                // An unset source gives false, and so default(TTarget), instead of letting the
                // cast fail.
                if (value == DependencyProperty.UnsetValue)
                {
                    return false;
                }

                // The disconnected item is compared by reference. When the reflection lookup found
                // nothing, the field is null and this check is skipped.
                if (_disconnectedItem != null && value == _disconnectedItem)
                {
                    return false;
                }

                if (!CheckValue<TSource>(values[n]))
                {
                    // n is the index of the offending element in the values array.
                    throw new System.InvalidOperationException(
                        ErrorStringTable.GetString("InvalidValueItemType", n.ToString(), typeof(TTarget).Name));
                }
            }
            return true;
        }

        /// <summary>
        /// Checks to whether the target types for converting back is correct.
        /// </summary>
        /// <param name="value">
        /// The value that has to be converter back to the source values.
        /// </param>
        /// <param name="targetTypes">
        /// The collection of types to convert back to.
        /// </param>
        /// <returns>
        /// True if the check passes, otherwise false.
        /// </returns>
        protected virtual bool ValidateConvertBack(object value, System.Type[] targetTypes)
        {
            if (targetTypes == null)
            {
                throw new SmartArgumentNullException(() => targetTypes);
            }
            return true;
        }
        #endregion // Virtual Methods

        #region Private Static Methods
        /// <summary>
        /// Checks to see whether the value that has been passed is of the specified type or
        /// is null.
        /// </summary>
        /// <typeparam name="T">
        /// The type to check to see if the specified value belongs too.
        /// </typeparam>
        /// <param name="value">
        /// The value used for the check.
        /// </param>
        /// <returns>
        /// True if the value passes; otherwise false.
        /// </returns>
        private static bool CheckValue<T>(object value)
        {
            // Passes when the value is a T, or when it is null and T is a reference or nullable
            // type. For bool, null fails; for string and Nullable<int>, null passes; for double, a
            // boxed int fails.
            if (!(value is T) &&
                (value != null || (typeof(T).IsValueType && System.Nullable.GetUnderlyingType(typeof(T)) == null)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a reference to the disconnected item object so we can interrogate the
        /// value that is returned.
        /// </summary>
        /// <returns>
        /// The boxed value returned when the binding is disconnected from its source.
        /// </returns>
        private static object CreateDisconnectedItemReference()
        {
            // Reads a non-public static field of BindingExpressionBase by name. Static fields of a
            // generic class exist once per closed type, so this lookup runs once for each TSource
            // and TTarget pair.
            System.Type bindingType = typeof(BindingExpressionBase);
            BindingFlags staticNonPublic = BindingFlags.Static | BindingFlags.NonPublic;
            FieldInfo disconnectedItem = bindingType.GetField("DisconnectedItem", staticNonPublic);
            if (disconnectedItem == null)
            {
                return null;
            }
            return disconnectedItem.GetValue(null);
        }
        #endregion // Private Static Methods

        #region Fields
        /// <summary>
        /// Represents the reference to the disconnected item object so we can interrogate
        /// for a disconnected binding.
        /// </summary>
        private static object _disconnectedItem = CreateDisconnectedItemReference();
        #endregion // Fields
    } // LORVIVIO.Editor.Controls.Converters.MultiValueConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
