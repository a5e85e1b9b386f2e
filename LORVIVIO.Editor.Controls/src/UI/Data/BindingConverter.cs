using System;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a strongly typed base class for both value converters and markup extensions.
    /// </summary>
    /// <typeparam name="TSource">
    /// The type that the binding converter will be converting from.
    /// </typeparam>
    /// <typeparam name="TTarget">
    /// The type that the binding converter will be converting to.
    /// </typeparam>
    public abstract class BindingConverter<TSource, TTarget> : MarkupExtension, IValueConverter
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BindingConverter{TSource, TTarget}"/>
        /// class.
        /// </summary>
        protected BindingConverter()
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
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null passes only when TSource can hold null, that is a reference type or
            // Nullable<T>. For Boolean, a null from the binding throws here rather than falling
            // back to a default value.
            if (!ConvertValue(value, out TSource sourceValue))
            {
                throw new InvalidCastException("Incompatible input object");
            }

            // Checked after the input check, so a bad input reports an InvalidCastException even
            // when the target type is also wrong.
            if (!ValidTargetType<TTarget>(targetType))
            {
                // A target of String is always accepted, because the binding engine asks for
                // strings, for example for ToolTip or Text, and then formats the returned object
                // itself.
                throw new InvalidOperationException("Incompatible target type");
            }

            // The three-argument overload falls through to the two- and one-argument overloads, so
            // a derived class overrides only the one it needs.
            return this.ConvertOverride(sourceValue, parameter, culture);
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
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same rules as Convert but reversed, so the incoming value must be assignable to
            // TTarget.
            if (!ConvertValue(value, out TTarget targetValue))
            {
                throw new InvalidCastException("Incompatible input object");
            }

            // ConvertBack accepts String targets just as Convert does.
            if (!ValidTargetType<TSource>(targetType))
            {
                throw new InvalidOperationException("Incompatible target type");
            }

            return this.ConvertBackOverride(targetValue, parameter, culture);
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
            // The converter can be written as a markup extension inline in XAML, and each use
            // creates its own instance with its own property values.
            return this;
        }

        /// <summary>
        /// When overridden in a derived class, converts back the supplied value to the
        /// <see cref="TSource"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="TTarget"/> value.
        /// </returns>
        protected virtual TSource ConvertBackOverride(TTarget value)
        {
            // Converting back is opt-in, so a two-way binding on a converter that does not
            // override this fails with NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// When overridden in a derived class, converts back the supplied value to the
        /// <see cref="TSource"/> representation with the specified parameter provided.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <param name="parameter">
        /// The parameters to use when converting.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="TTarget"/> value.
        /// </returns>
        protected virtual TSource ConvertBackOverride(TTarget value, object parameter)
        {
            return ConvertBackOverride(value);
        }

        /// <summary>
        /// When overridden in a derived class, converts back the supplied value to the
        /// <see cref="TSource"/> representation with the specified parameter and culture provided.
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
        /// The value converted from the supplied top a <see cref="TTarget"/> value.
        /// </returns>
        protected virtual TSource ConvertBackOverride(TTarget value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBackOverride(value, parameter);
        }

        /// <summary>
        /// When overridden in a derived class, converts the supplied value to the
        /// <see cref="TTarget"/> representation.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="TTarget"/> value.
        /// </returns>
        protected virtual TTarget ConvertOverride(TSource value)
        {
            // A derived class must override one of the three ConvertOverride overloads. Otherwise
            // the chain ends here and throws NotImplementedException.
            throw new NotImplementedException();
        }

        /// <summary>
        /// When overridden in a derived class, converts the supplied value to the
        /// <see cref="TTarget"/> representation with the specified parameters provided.
        /// </summary>
        /// <param name="value">
        /// The value that is to be converted.
        /// </param>
        /// <param name="parameter">
        /// The parameters to use when converting.
        /// </param>
        /// <returns>
        /// The value converted from the supplied top a <see cref="TTarget"/> value.
        /// </returns>
        protected virtual TTarget ConvertOverride(TSource value, object parameter)
        {
            return ConvertOverride(value);
        }

        /// <summary>
        /// When overridden in a derived class, converts the supplied value to the
        /// <see cref="TTarget"/> representation with the specified parameter and culture provided.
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
        /// The value converted from the supplied top a <see cref="TTarget"/> value.
        /// </returns>
        protected virtual TTarget ConvertOverride(TSource value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertOverride(value, parameter);
        }

        /// <summary>
        /// Converts the specified value into a value of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to convert the specified object to.</typeparam>
        /// <param name="value">The value to convert.</param>
        /// <param name="converted">The converted value.</param>
        /// <returns>True if the object can be converted to the specified type; otherwise, false.</returns>
        private static bool ConvertValue<T>(Object value, out T converted)
        {
            Boolean convertable;

            if (value == null)
            {
                Type type = typeof(T);
                // For a null value, reference types and Nullable<T> count as convertible and plain
                // value types do not. For example, null into int fails, but null into int? or into
                // string passes.
                convertable = !type.IsValueType || IsNullableType(type);
            }
            else
            {
                // An exact or derived runtime type is required. No numeric widening is done, so a
                // boxed long does not pass as an int.
                convertable = typeof(T).IsAssignableFrom(value.GetType());
            }

            // The cast cannot fail here, because convertable already proves that the value is
            // assignable to T.
            converted = convertable ? (T)value : default(T);
            return convertable;
        }

        /// <summary>
        /// Returns a value indicating whether the specified type is a Nullable(T).
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>True if the specified type is a Nullable(T); otherwise, false.</returns>
        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Returns a value indicating whether the specified target type is valid.
        /// </summary>
        /// <typeparam name="T">The type that will be returned by the converter.</typeparam>
        /// <param name="targetType">The type to convert the value to.</param>
        /// <returns>True if the target type is valid; otherwise, false.</returns>
        private static Boolean ValidTargetType<T>(Type targetType)
        {
            // The target type must be able to hold T, so an object target accepts any T.
            return targetType.IsAssignableFrom(typeof(T)) || targetType == typeof(String);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.BindingConverter{TSource, TTarget} {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
