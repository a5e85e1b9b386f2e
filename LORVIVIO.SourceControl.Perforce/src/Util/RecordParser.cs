using System;
using P4API;

namespace LORVIVIO.SourceControl.Perforce.Util
{

    /// <summary>
    /// Reads typed values from the fields of a Perforce tagged record; a missing or unreadable field gives the
    /// default value.
    /// </summary>
    public static class RecordParser
    {
        #region Static Controller Methods
        /// <summary>
        /// String field value.
        /// </summary>
        public static String GetStringField(P4Record record, String key, String defaultValue = null)
        {
            String value;
            if (record.Fields.TryGetValue(key, out value))
                return (value);
            return (defaultValue);
        }

        /// <summary>
        /// Integer field value (e.g. "rev", "headRev").
        /// </summary>
        public static int GetIntField(P4Record record, String key, int defaultValue = 0)
        {
            int value;
            if (int.TryParse(GetStringField(record, key), out value))
                return (value);
            return (defaultValue);
        }

        /// <summary>
        /// Changelist number field value; "default" is changelist 0.
        /// </summary>
        public static uint GetChangelistField(P4Record record, String key, uint defaultValue)
        {
            String text = GetStringField(record, key);
            uint value;
            if (0 == String.Compare(text, "default"))
                return (0);
            if (UInt32.TryParse(text, out value))
                return (value);
            return (defaultValue);
        }

        /// <summary>
        /// Date/time field value, converted by the connection from server time.
        /// </summary>
        public static DateTime GetDateTimeField(P4Connection p4, P4Record record, String key, DateTime defaultValue)
        {
            String text = GetStringField(record, key);
            if (String.IsNullOrEmpty(text))
                return (defaultValue);
            try
            {
                return (p4.ConvertDate(text));
            }
            catch (FormatException)
            {
                return (defaultValue);
            }
        }

        /// <summary>
        /// True when the record carries the flag field (e.g. "unmap", "isMapped"), whatever its value.
        /// </summary>
        public static bool IsFlagPresent(P4Record record, String flag)
        {
            return (record.Fields.ContainsKey(flag));
        }
        #endregion // Static Controller Methods
    }

} // LORVIVIO.SourceControl.Perforce.Util namespace
