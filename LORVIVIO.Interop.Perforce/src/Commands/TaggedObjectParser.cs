using Perforce.P4;
using System;
using System.Linq;

namespace LORVIVIO.Interop.Perforce.Commands
{
    /// <summary>
    /// Parses TaggedObject values from Perforce.
    /// </summary>
    public static class TaggedObjectParser
    {
        #region Static Methods

        /// <summary>
        /// Determines if a field in a changelist equals 1.
        /// </summary>
        public static bool IsFlagSet(TaggedObject record, String field)
        {
            if (record.ContainsKey(field))
            {
                // Any value other than 1, such as 0 or 2, counts as unset; text that is not a
                // number throws FormatException.
                if (Int32.Parse(record[field]) != 1)
                    return false;
                else
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if a field in a changelist is present.
        /// </summary>
        public static bool IsFlagPresent(TaggedObject record, String field)
        {
            return record.ContainsKey(field);
        }
        /// <summary>
        /// Pull an integer field out of a perforace data structure.
        /// </summary>
        public static int GetIntField(TaggedObject record, String field, int defaultValue = 0)
        {
            if (!record.ContainsKey(field))
                return defaultValue;

            // A field that is present but not numeric throws instead of falling back to the
            // default.
            return Int32.Parse(record[field]);
        }

        /// <summary>
        /// Pull a changelist field out of a perforce data structure.
        /// </summary>
        public static UInt32 GetChangelistField(TaggedObject record, String field, UInt32 defaultValue = 0)
        {
            UInt32 cl;
            if (record.ContainsKey(field) &&
                record[field] != "default" &&
                UInt32.TryParse(record[field], out cl))
            {
                return cl;
            }

            return defaultValue;
        }

        /// <summary>
        /// Pull a string field out of a perforace data structure.
        /// </summary>
        public static String GetStringField(TaggedObject record, String field, String defaultValue = "")
        {
            if (!record.ContainsKey(field))
                return defaultValue;

            // A field that is present but empty is returned as empty, not replaced by the default.
            return record[field];
        }

        /// <summary>
        /// Get a date/time value out of a string field in a record.
        /// </summary>
        public static DateTime GetDateTimeField(TaggedObject record, String field, DateTime defaultValue = new DateTime())
        {
            String value = GetStringField(record, field);
            // A missing field and an empty field both give the default value.
            if (String.IsNullOrEmpty(value))
                return (defaultValue);

            // The value is read as Unix epoch seconds. For
            // example, 0 gives 1 January 1970 UTC. A value above Int32 range throws.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Int32.Parse(value));
        }
        #endregion // Static Methods
    }
} // LORVIVIO.Interop.Perforce.Commands namespace
