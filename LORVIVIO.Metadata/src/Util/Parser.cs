using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Resources;

namespace LORVIVIO.Metadata.Util
{
    /// <summary>
    /// Value parsing for definition (PSC) attributes. Integer attributes may name a constant
    /// defined by a const element; failed parses are recorded as errors on the member's
    /// dictionary and leave the given default.
    /// </summary>
    public static class Parser
    {
        #region Member Data
        /// <summary>
        /// Constants defined by const elements, by name.
        /// </summary>
        private static readonly Dictionary<String, String> m_constants = new Dictionary<String, String>();
        #endregion // Member Data

        #region Public Methods
        /// <summary>
        /// Register a named constant; a later definition replaces an earlier one.
        /// </summary>
        public static void AddConstant(String name, String value)
        {
            if (String.IsNullOrEmpty(name))
                return;
            lock (m_constants)
                m_constants[name] = value;
        }

        /// <summary>
        /// Parse an integer (decimal or 0x hex) or the name of a constant.
        /// </summary>
        public static bool GetIntegerValue(String s, IMember member, out int result, int defaultValue)
        {
            long value;
            if (TryParseInteger(s, out value) && value >= Int32.MinValue && value <= UInt32.MaxValue)
            {
                result = unchecked((int)value);
                return (true);
            }
            result = defaultValue;
            AddError(member, s);
            return (false);
        }

        /// <summary>
        /// Parse an integer of the given integral type, checking its range.
        /// </summary>
        public static bool GetIntegralValue<T>(String s, IMember member, out T result, T defaultValue)
        {
            long value;
            if (TryParseInteger(s, out value))
            {
                try
                {
                    result = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                    return (true);
                }
                catch (OverflowException)
                {
                }
            }
            result = defaultValue;
            AddError(member, s);
            return (false);
        }

        /// <summary>
        /// Parse a float (invariant culture, optional trailing 'f').
        /// </summary>
        public static bool GetFloatValue(String s, IMember member, out float result, float defaultValue)
        {
            if (TryParseFloat(s, out result))
                return (true);
            result = defaultValue;
            AddError(member, s);
            return (false);
        }

        /// <summary>
        /// Parse a bool ("true"/"false", any case, or 1/0).
        /// </summary>
        public static bool GetBoolValue(String s, IMember member, out bool result, bool defaultValue)
        {
            String value = (null == s ? String.Empty : Resolve(s).Trim());
            if (Boolean.TryParse(value, out result))
                return (true);
            if ("1" == value || "0" == value)
            {
                result = ("1" == value);
                return (true);
            }
            result = defaultValue;
            AddError(member, s);
            return (false);
        }

        /// <summary>
        /// Parse count floats separated by whitespace or commas; missing trailing values take the
        /// default.
        /// </summary>
        public static bool GetMulitpleFloatValuesFromString(String s, IMember member, out float[] result, int count, float defaultValue)
        {
            result = new float[count];
            for (int i = 0; i < count; ++i)
                result[i] = defaultValue;

            String[] parts = (null == s ? new String[0] :
                s.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            if (parts.Length > count)
            {
                AddError(member, s);
                return (false);
            }
            for (int i = 0; i < parts.Length; ++i)
            {
                if (!TryParseFloat(parts[i], out result[i]))
                {
                    result[i] = defaultValue;
                    AddError(member, s);
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Parse a colour given as a 0xAARRGGBB / decimal 32-bit value.
        /// </summary>
        public static bool GetColourValue(String s, IMember member, out Color result, Color defaultValue)
        {
            long value;
            if (TryParseInteger(s, out value) && value >= 0 && value <= UInt32.MaxValue)
            {
                UInt32 argb = (UInt32)value;
                result = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                return (true);
            }
            result = defaultValue;
            AddError(member, s);
            return (false);
        }
        #endregion // Public Methods

        #region Internal Methods
        /// <summary>
        /// Parse an integer (decimal, 0x hex, or a constant's name) without reporting errors.
        /// </summary>
        internal static bool TryParseInteger(String s, out long value)
        {
            value = 0;
            if (String.IsNullOrWhiteSpace(s))
                return (false);

            String text = Resolve(s).Trim();
            bool negative = text.StartsWith("-");
            if (negative)
                text = text.Substring(1);

            bool parsed;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                ulong hex;
                parsed = UInt64.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out hex);
                value = unchecked((long)hex);
            }
            else
            {
                parsed = Int64.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }
            if (negative)
                value = -value;
            return (parsed);
        }

        /// <summary>
        /// Parse a float without reporting errors.
        /// </summary>
        internal static bool TryParseFloat(String s, out float value)
        {
            value = 0.0f;
            if (String.IsNullOrWhiteSpace(s))
                return (false);

            String text = Resolve(s).Trim();
            if (text.EndsWith("f", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(0, text.Length - 1);
            return (Single.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value));
        }
        #endregion // Internal Methods

        #region Private Methods
        /// <summary>
        /// Replace the name of a constant by its value.
        /// </summary>
        private static String Resolve(String s)
        {
            String trimmed = s.Trim();
            lock (m_constants)
            {
                String value;
                if (m_constants.TryGetValue(trimmed, out value))
                    return (value);
            }
            return (s);
        }

        /// <summary>
        /// Record a value that failed to parse on the member's dictionary.
        /// </summary>
        private static void AddError(IMember member, String s)
        {
            if (null == member || null == member.Dictionary)
                return;
            member.Dictionary.AddError(String.Format(SR.ValueInvalid, s, member.Filename, member.LineNumber));
        }
        #endregion // Private Methods
    } // Parser

} // LORVIVIO.Metadata.Util namespace
