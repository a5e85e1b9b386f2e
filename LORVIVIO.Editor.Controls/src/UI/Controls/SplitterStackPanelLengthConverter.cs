/*
 * Converts SplitterStackPanelLength values to and from strings, numbers and InstanceDescriptor
 * objects for markup and design-time serialization. Strings are parsed by the private FromString,
 * where a trailing "*" selects the Fill unit and anything else the Stretch unit. ToString writes
 * the same forms back, so a written value parses to the same unit and number. The internal
 * overloads fix the culture to invariant.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using System.Windows.Threading;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Converts instances of other types to and from instances of <see cref="SplitterStackPanelLength"/>.
	/// </summary>
	public class SplitterStackPanelLengthConverter : TypeConverter
	{
		/// <summary>
		/// The invariant culture makes "." the decimal separator whatever the current culture is.
		/// </summary>
		internal static SplitterStackPanelLength FromString(string s)
		{
			return SplitterStackPanelLengthConverter.FromString(s, CultureInfo.InvariantCulture);
		}

		internal static string ToString(SplitterStackPanelLength length)
		{
			return SplitterStackPanelLengthConverter.ToString(length, CultureInfo.InvariantCulture);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			switch (Type.GetTypeCode(sourceType))
			{
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
				case TypeCode.String:
					return true;

				default:
					return false;
			}
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || destinationType == typeof(InstanceDescriptor);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Throws for null input or any type whose type code is not one of the numeric codes or
			// String.
			if (value == null || !this.CanConvertFrom(value.GetType()))
			{
				throw this.GetConvertFromException(value);
			}

			if (value is string s)
			{
				return SplitterStackPanelLengthConverter.FromString(s, culture);
			}
			else
			{
				double d = Convert.ToDouble(value, culture);
				// A NaN number becomes 1.0 before the length is built.
				if (DoubleUtil.IsNaN(d))
				{
					d = 1.0;
				}

				return new SplitterStackPanelLength(d);
			}
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (value is SplitterStackPanelLength length)
			{
				if (destinationType == typeof(string))
				{
					return SplitterStackPanelLengthConverter.ToString(length, culture);
				}
				else if (destinationType == typeof(InstanceDescriptor))
				{
					return SplitterStackPanelLengthConverter.ToInstanceDescriptor(length);
				}
			}

			// Reached when the value is not a SplitterStackPanelLength, or when the destination is
			// neither string nor InstanceDescriptor.
			throw this.GetConvertToException(value, destinationType);
		}

		private static SplitterStackPanelLength FromString(string s, CultureInfo cultureInfo)
		{
			string trimmed = s.Trim();
			double value = 1.0;
			SplitterStackPanelLengthUnitType unitType = SplitterStackPanelLengthUnitType.Stretch;

			if (trimmed.EndsWith("*"))
			{
				unitType = SplitterStackPanelLengthUnitType.Fill;
				if (trimmed.Length != 1)
				{
					value = Convert.ToDouble(trimmed.Substring(0, trimmed.Length - 1), cultureInfo);
				}
			}
			else
			{
				value = Convert.ToDouble(trimmed, cultureInfo);
			}

			return new SplitterStackPanelLength(value, unitType);
		}

		private static InstanceDescriptor ToInstanceDescriptor(SplitterStackPanelLength length)
		{
			Type type = typeof(SplitterStackPanelLength);
			// This needs a public constructor that takes a double and a unit type, in that order,
			// so that serialized code rebuilds both the value and the unit.
			Type[] types = new Type[2] { typeof(double), typeof(SplitterStackPanelLengthUnitType) };
			ConstructorInfo constructor = type.GetConstructor(types);
			object[] arguments = new object[2] { length.Value, length.UnitType };
			return new InstanceDescriptor(constructor, arguments);
		}

		private static string ToString(SplitterStackPanelLength length, CultureInfo cultureInfo)
		{
			string s;
			if (length.IsFill)
			{
				// A Fill of 1.0 is written as a bare "*", which the parser reads back as 1.0.
				if (length.Value == 1.0)
				{
					s = "*";
				}
				else
				{
					s = string.Format(cultureInfo, "{0}*", length.Value);
				}
			}
			else
			{
				s = Convert.ToString(length.Value, cultureInfo);
			}

			return s;
		}
	}
}
