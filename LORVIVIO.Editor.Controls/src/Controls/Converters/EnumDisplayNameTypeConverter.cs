using System;
using System.ComponentModel;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Maps enum values of EnumType to and from the text of the DisplayNameAttribute on their
    /// fields. It falls back to EnumConverter for member names and for other types.
    /// </summary>
    public class EnumDisplayNameTypeConverter : EnumConverter
    {
        #region Construction
        public EnumDisplayNameTypeConverter(Type type)
            : base(type)
        {
        }
        #endregion Construction

        #region EnumConverter Overrides
        /// <summary>
        /// Converts from the given value object to the enumeration type using the specified
        /// context and culture information.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a format context.
        /// You can use this object to get additional information about the environment this
        /// converter is being called from. This may be null, so you should always check.
        /// Also, properties on the context object may also return null.
        /// </param>
        /// <param name="culture">The System.Globalization.CultureInfo to use as the current culture.</param>
        /// <param name="value">The System.Object to convert.</param>
        /// <returns>
        /// An System.Object that represents the converted value.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The search is linear over every value. The match is exact, ordinal and
            // case-sensitive. When two members share a display name, the first in GetValues order
            // wins.
            if (value is string)
            {
                foreach (Enum item in Enum.GetValues(this.EnumType))
                {
                    DisplayNameAttribute attribute =
                        LORVIVIO.Base.Extensions.EnumExtensions.GetAttributeOfType<DisplayNameAttribute>(item);
                    if (attribute != null && attribute.DisplayName.Equals((string)value))
                    {
                        return item;
                    }
                }
            }

            // Non-string input, and strings that match no display name, go to EnumConverter's own
            // parsing of member names.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified
        /// context and culture information.
        /// </summary>
        /// <param name="context">
        /// An System.ComponentModel.ITypeDescriptorContext that provides a format context.
        /// You can use this object to get additional information about the environment this
        /// converter is being called from. This may be null, so you should always check.
        /// Also, properties on the context object may also return null.
        /// </param>
        /// <param name="culture">
        /// A System.Globalization.CultureInfo. If null is passed, the current culture
        /// is assumed.
        /// </param>
        /// <param name="value">The System.Object to convert.</param>
        /// <param name="destinationType">The System.Type to convert the value parameter to.</param>
        /// <returns>
        /// An System.Object that represents the converted value.
        /// </returns>
        public override object ConvertTo(
            ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    Type valueType = value.GetType();
                    // A field is found only when the value is a single named member. Combined
                    // flags such as "A, B" and undefined numbers have no field and end as an empty
                    // string.
                    System.Reflection.FieldInfo fieldInfo = valueType.GetField(value.ToString());
                    if (fieldInfo != null)
                    {
                        DisplayNameAttribute[] attributes = (DisplayNameAttribute[])fieldInfo.GetCustomAttributes(typeof(DisplayNameAttribute), false);
                        // An empty display name counts as absent, so the member name is used.
                        if (attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].DisplayName))
                        {
                            return attributes[0].DisplayName;
                        }
                        else
                        {
                            return value.ToString();
                        }
                    }
                }

                // Reached for a null value and for values with no matching field.
                return string.Empty;
            }

            // Destination types other than string keep EnumConverter behaviour.
            return base.ConvertTo(context, culture, value, destinationType);
        }
        #endregion EnumConverter Overrides

    } // LORVIVIO.Editor.Controls.Converters.EnumDisplayNameTypeConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
