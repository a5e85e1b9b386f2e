using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LORVIVIO.Interop.Perforce.Serialisation
{
    /// <summary>
    /// Writes keyed command data (tagged output, numbered arguments) as text for the log.
    /// </summary>
    public static class DictionaryFormatExtensions
    {
        /// <summary>
        /// One line per entry, "key{separator}value", each line indented by the given number of
        /// spaces and the keys padded to the longest key. Values longer than
        /// <paramref name="maxValueLength"/> are cut and end in "...".
        /// </summary>
        public static String Format<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, String separator,
            Int32 indent, Int32 maxValueLength)
        {
            StringBuilder sb = new StringBuilder();
            if (dictionary == null || dictionary.Count == 0)
            {
                return String.Empty;
            }

            Int32 keyWidth = dictionary.Keys.Max(key => Convert.ToString(key).Length);
            String padding = new String(' ', System.Math.Max(0, indent));
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                String value = Convert.ToString(pair.Value) ?? String.Empty;
                if (value.Length > maxValueLength)
                {
                    value = value.Substring(0, System.Math.Max(0, maxValueLength)) + "...";
                }
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }
                sb.Append(padding).Append(Convert.ToString(pair.Key).PadRight(keyWidth)).Append(separator).Append(value);
            }
            return sb.ToString();
        }
    }
} // LORVIVIO.Interop.Perforce.Serialisation namespace
