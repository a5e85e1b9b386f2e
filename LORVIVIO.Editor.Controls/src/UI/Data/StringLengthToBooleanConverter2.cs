using System;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a converter that can be used to convert between the length of a string and a
    /// <see cref="Boolean"/> value.
    /// </summary>
    public class StringLengthToBooleanConverter2 : ComparisonConverter<string, int, bool>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="StringLengthToBooleanConverter2"/> class.
        /// </summary>
        public StringLengthToBooleanConverter2()
        {
            // With these defaults, any string whose length is more than 0 gives true.
            this.TriggerValue = 0;
            this.Operation = ComparisonConverter<string, int, bool>.ComparisonOperation.GreaterThan;
            this.ComparisonPastValue = true;
            this.ComparisonFailedValue = false;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Gets the <see cref="SourceTriggerValue"/> from the specified source value.
        /// </summary>
        /// <param name="value">
        /// The source value to get the converted value from.
        /// </param>
        /// <returns>
        /// The converted source value.
        /// </returns>
        protected override SourceTriggerValue GetTriggerTypeValueFromSource(string value)
        {
            // Null, empty or whitespace-only strings skip the comparison and give
            // ComparisonFailedValue. So "   " gives false even though its length is 3, whatever
            // TriggerValue and Operation are set to.
            if (String.IsNullOrWhiteSpace(value))
            {
                return SourceTriggerValue.Failed;
            }

            // The length counts the whole string, including leading and trailing whitespace.
            return new SourceTriggerValue(value.Length);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.StringLengthToBooleanConverter2 {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
