using System;
using System.Reflection;

namespace LORVIVIO.Interop.Incredibuild.Attributes
{
    /// <summary>
    /// XgConsoleParameter attribute class extensions
    /// </summary>
    public static class XgConsoleParameterAttributeExtensions
    {
        /// <summary>
        /// Get the string value attached to XgConsoleParameter attribute from an enumeration value.
        /// </summary>
        /// <param name="value">An enumeration value.</param>
        /// <returns>Value.</returns>
        public static string GetEnumValue(this Enum value)
        {
            // Falls back to the enum member name when there is no attribute. A value that matches
            // no single named member, such as a combination of flags, gives no field here.
            XgConsoleParameterAttribute[] attributes = (XgConsoleParameterAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(XgConsoleParameterAttribute), false);
            if (0 == attributes.Length)
                return value.ToString();
            else
                return attributes[0].Value;
        }
    }

} // LORVIVIO.Interop.Incredibuild.Attributes namespace
