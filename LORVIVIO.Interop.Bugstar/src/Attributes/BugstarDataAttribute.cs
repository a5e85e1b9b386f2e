using System;
using System.Linq;

namespace LORVIVIO.Interop.Bugstar.Attributes
{
    /// <summary>
    /// Attribute denoting that the enum or object should be mapped to the supplied string value 
    /// when communicating with the bugstar service.
    /// </summary>
    public class BugstarDataAttribute : Attribute
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Data
        {
            get;
            private set;
        }

        /// <param name="dataName">The form data string value to assign to the enum value</param>
        public BugstarDataAttribute(String dataName)
        {
            this.Data = dataName;
        }
    } // BugstarDataAttribute

    /// <summary>
    /// Attribute methods to assist with converting enums to string or back again.
    /// </summary>
    public static class BugstarDataExtensions
    {
        /// <summary>
        /// Helper method to make it easy to grab the string assigned via the attribute.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static String GetBugstarData(this Enum value)
        {
            Type type = value.GetType();
            // The field is found by the value's name, so a value that matches no single named
            // member gives no field, and the next line throws.
            System.Reflection.FieldInfo fi = type.GetField(value.ToString());
            BugstarDataAttribute[] attributes = fi.GetCustomAttributes(typeof(BugstarDataAttribute), false) as BugstarDataAttribute[];
            // A member without the attribute maps to an empty string.
            return (attributes.Any() ? attributes[0].Data : string.Empty);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T GetBugstarEnumFromString<T>(String value)
        {
            Type type = typeof(T);
            // T must be an enum type, or Enum.GetValues throws ArgumentException.
            T[] values = (T[])Enum.GetValues(type);
            foreach (T val in values)
            {
                System.Reflection.FieldInfo fi = type.GetField(val.ToString());
                BugstarDataAttribute[] attributes = fi.GetCustomAttributes(typeof(BugstarDataAttribute), false) as BugstarDataAttribute[];
                // Matching ignores case, and the first match in value order wins; no match throws
                // ArgumentOutOfRangeException.
                if (attributes.Length > 0 && String.Equals(attributes[0].Data, value, StringComparison.OrdinalIgnoreCase))
                    return val;
            }
            throw new ArgumentOutOfRangeException("value");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool TryGetBugstarEnumFromString<T>(this String value, out T result)
        {
            Type type = typeof(T);
            T[] values = (T[])Enum.GetValues(type);
            foreach (T val in values)
            {
                System.Reflection.FieldInfo fi = type.GetField(val.ToString());
                BugstarDataAttribute[] attributes = fi.GetCustomAttributes(typeof(BugstarDataAttribute), false) as BugstarDataAttribute[];
                // Matching ignores case, and the first match in value order wins.
                if (attributes.Any() && String.Equals(attributes[0].Data, value, StringComparison.OrdinalIgnoreCase))
                {
                    result = val;
                    return (true);
                }
            }
            // No match gives default(T), the zero value of the enum, and a false return.
            result = default(T);
            return (false);
        }
    } // BugstarDataExtensions
} // LORVIVIO.Interop.Bugstar.Attributes
