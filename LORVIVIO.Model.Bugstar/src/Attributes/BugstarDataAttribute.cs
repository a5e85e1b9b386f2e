/*
 * Maps enum members to the text Bugstar uses for them, and back again. GetBugstarData reads the
 * attribute on the field for a given value. GetBugstarEnumFromString scans every member of the
 * enum type for one whose attribute text matches the given string.
 */
using System;
using System.Reflection;

namespace LORVIVIO.Model.Bugstar.Attributes
{
    /// <summary>
    /// Bugstar Data attribute to associate an enumeration value with a textual 
    /// string that is used for serialising data (e.g. within the Bugstar Issues).
    /// </summary>
    public class BugstarDataAttribute : Attribute
    {
        public string Data { get; private set; }

        public BugstarDataAttribute(string data_name)
        {
            Data = data_name;
        }
    }

    public static class BugstarDataAttributeExtensions
    {
        public static string GetBugstarData(this Enum value)
        {
            Type type = value.GetType();
            FieldInfo info = type.GetField(value.ToString());
            BugstarDataAttribute[] attributes =
                info.GetCustomAttributes(typeof(BugstarDataAttribute), false) as BugstarDataAttribute[];
            // A member without the attribute yields an empty string rather than its own name.
            if (attributes.Length > 0)
            {
                return attributes[0].Data;
            }
            else
            {
                return string.Empty;
            }
        }

        public static BugstarEnum GetBugstarEnumFromString<BugstarEnum>(string value, BugstarEnum defValue)
        {
            Type type = typeof(BugstarEnum);
            BugstarEnum[] values = (BugstarEnum[])Enum.GetValues(type);

            foreach (BugstarEnum val in values)
            {
                FieldInfo info = type.GetField(val.ToString());
                BugstarDataAttribute[] attributes = (BugstarDataAttribute[])info.GetCustomAttributes(typeof(BugstarDataAttribute), false);
                if (attributes.Length > 0)
                {
                    // The comparison ignores case, so "ABC" and "abc" find the same member. The
                    // first match in Enum.GetValues order wins, and defValue is returned when no
                    // member matches.
                    if (string.Compare(attributes[0].Data, value, true) == 0)
                    {
                        return val;
                    }
                }
            }

            return defValue;
        }
    }

} // LORVIVIO.Model.Bugstar.Attributes namespace
