using System;
using System.Linq;

namespace LORVIVIO.SourceControl.Perforce.Attributes
{
    /// <summary>
    /// .NET Attribute to add a constant string to a DataContract Enumeration
    /// used in Perforce commands.
    /// </summary>
    public class PerforceConstantAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// Constant string from this Attribute.
        /// </summary>
        public string Constant
        {
            get { return (this._constant); }
            private set { this._constant = value; }
        }
        #endregion // Properties

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="constant"></param>
        public PerforceConstantAttribute(string constant)
        {
            this.Constant = constant;
        }

        /// <summary>
        /// Convert string to enumerated value, using the PerforceConstantAttribute
        /// on enum values.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetEnumValueFromString<T>(string input,
            T defaultValue)
            where T : struct,
                IConvertible
        {
            // The constraint cannot require an enum, so this is checked at run time.
            if (!typeof(T).IsEnum)
                throw new ArgumentException("Generic 'T' must be an enumerated type.");

            T[] values = (T[])Enum.GetValues(typeof(T));
            foreach (T value in values)
            {
                // Looks up the field by the value name; enum members that share one value resolve
                // to whichever name ToString gives.
                System.Reflection.FieldInfo fi = typeof(T).GetField(value.ToString());
                PerforceConstantAttribute[] attributes = fi.GetCustomAttributes(typeof(PerforceConstantAttribute), false)
                    as PerforceConstantAttribute[];
                // Values without the attribute are never matched, even against an empty input.
                if (0 == attributes.Length)
                    continue;

                // Only the first attribute is used if more than one is present.
                string pcValue = attributes.Length > 0 ? attributes[0].Constant : "";
                // The comparison is ordinal-insensitive to nothing: case and culture follow
                // String.Compare defaults, so case must match.
                if (0 == String.Compare(pcValue, input))
                    return (value);
            }
            // Returned when the input matches no constant, including a null input.
            return (defaultValue);
        }

        #region Private Members
        private string _constant;
        #endregion // Private Members
    }

} // LORVIVIO.SourceControl.Perforce.Attributes namespace
