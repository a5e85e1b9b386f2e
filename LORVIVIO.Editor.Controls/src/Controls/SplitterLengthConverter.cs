using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a type converter to convert <see cref="SplitterLength"/> structures
    /// to and from other representations.
    /// </summary>
    public class SplitterLengthConverter : TypeConverter
    {
        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="SplitterLengthConverter"/> class.
        /// </summary>
        public SplitterLengthConverter()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns whether the type converter can convert an object of the specified
        /// type to the converter's native type.
        /// </summary>
        /// <param name="context">
        /// A System.ComponentModel.ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <param name="sourceType">A System.Type that represents the type you want to convert from.</param>
        /// <returns>
        /// True if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // We only can convert from numeric values and strings
            switch (Type.GetTypeCode(sourceType))
            {
                // Only these numeric types and strings report true. Byte, SByte, Char, Boolean and
                // DateTime fall through to false.
                case TypeCode.Decimal:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.String:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type.
        /// </summary>
        /// <param name="context">
        /// A System.ComponentModel.ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <param name="destinationType">A System.Type that represents the type you want to convert to.</param>
        /// <returns>
        /// True if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            // InstanceDescriptor lets a serializer rebuild a SplitterLength through its (double,
            // SplitterUnitType) constructor, as ConvertTo does below.
            return destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor);
        }
        #endregion

        #region Type Converter Methods
        /// <summary>
        /// Converts the given object to the converter's native type.
        /// </summary>
        /// <param name="context">
        /// A System.ComponentModel.ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <param name="culture">The System.Globalization.CultureInfo to use as the current culture.</param>
        /// <param name="value">The object to convert.</param>
        /// <returns>An System.Object that represents the converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // This should have never been called if this condition is true
            if (value == null || !base.CanConvertFrom(value.GetType()))
                throw this.GetConvertFromException(value);

            // From string
            if (value is string)
                return SplitterLengthConverter.FromString((string)value, culture);

            // From all other numeric values
            double d = Convert.ToDouble(value, culture);
            // Apart from NaN, every number passes through unchanged, including negatives and
            // infinities.
            if (Double.IsNaN(d))
                d = 1.0; // NaN translates to a stretch of one;

            // A bare number always becomes Stretch, never Fill; for example, 2.5 gives a 2.5
            // Stretch length. Only the string form can express Fill.
            return new SplitterLength(d, SplitterUnitType.Stretch);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">
        /// A System.ComponentModel.ITypeDescriptorContext that provides a format context.
        /// </param>
        /// <param name="culture">The System.Globalization.CultureInfo to use as the current culture.</param>
        /// <param name="value">The System.Object to convert.</param>
        /// <param name="destinationType">The System.Type to convert the value parameter to.</param>
        /// <returns>
        /// An System.Object that represents the converted value.
        /// </returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Checked before the value, so a null target type gives ArgumentNullException rather
            // than a conversion failure.
            if (destinationType == null)
                throw new ArgumentNullException("destinationType");

            // Anything that is not a SplitterLength, null included, falls through to
            // GetConvertToException.
            if (value != null && value is SplitterLength)
            {
                SplitterLength gridLength = (SplitterLength)value;

                // To string
                if (destinationType == typeof(string))
                    return this.ToString(gridLength, culture);

                // To (Instance)Descriptor
                if (destinationType.IsEquivalentTo(typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor)))
                {
                    // The constructor is found by its exact (double, SplitterUnitType) signature.
                    // If that constructor changes, GetConstructor returns null here.
                    return new InstanceDescriptor(
                       typeof(SplitterLength).GetConstructor(new Type[] { typeof(double), typeof(SplitterUnitType) }),
                       new Object[] { gridLength.Value, gridLength.SplitterUnitType });
                }
            }

            throw this.GetConvertToException(value, destinationType);
        }
        #endregion

        #region Private Methods
        internal static SplitterLength FromString(string s, CultureInfo cultureInfo)
        {
            // Surrounding whitespace is ignored, so " 2* " parses the same as "2*". A null string
            // throws NullReferenceException.
            string tempString = s.Trim();

            double d = 1.0;
            SplitterUnitType type = SplitterUnitType.Stretch;

            if (tempString == "*")
            {
                type = SplitterUnitType.Fill;
            }
            else if (tempString.EndsWith("*"))
            {
                type = SplitterUnitType.Fill;
                // The number before "*" is parsed with the given culture, so "1,5*" is 1.5 Fill
                // under a culture with a comma decimal separator.
                d = Convert.ToDouble(tempString.Substring(0, tempString.Length - 1), cultureInfo);
            }
            else
            {
                d = Convert.ToDouble(tempString, cultureInfo);
            }

            return new SplitterLength(d, type);
        }

        internal string ToString(SplitterLength length, CultureInfo cultureInfo)
        {
            // The inverse of FromString: 1 Fill writes "*", 2.5 Fill writes "2.5*", and Stretch
            // writes the bare number.
            if (length.SplitterUnitType == SplitterUnitType.Fill)
            {
                if (length.Value == 1.0)
                {
                    return "*";
                }

                return String.Format(cultureInfo, "{0}*", length.Value);
            }

            // Stretch values carry no suffix, so passing the text back through FromString gives
            // Stretch again.
            return Convert.ToString(length.Value, cultureInfo);
        }
        #endregion
    } // LORVIVIO.Editor.Controls.SplitterLengthConverter {Class}
} // LORVIVIO.Editor.Controls {Namespace}
