using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a converter that can be used to convert between the length of a string and a
    /// <see cref="Visibility"/> value.
    /// </summary>
    public class StringLengthToVisibilityConverter2 : ComparisonConverter<string, int, Visibility>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="StringLengthToVisibilityConverter2"/> class.
        /// </summary>
        public StringLengthToVisibilityConverter2()
        {
            // With these defaults, any non-blank string is Visible.
            this.TriggerValue = 0;
            this.Operation = ComparisonConverter<string, int, Visibility>.ComparisonOperation.GreaterThan;
            this.ComparisonPastValue = Visibility.Visible;
            this.ComparisonFailedValue = Visibility.Collapsed;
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
            // Null, empty or whitespace-only strings are always Collapsed by default, whatever the
            // trigger or operation. For example, "  " is Collapsed.
            if (String.IsNullOrWhiteSpace(value))
            {
                return SourceTriggerValue.Failed;
            }

            // Length is measured on the string exactly as given, whitespace included. "a " gives
            // 2.
            return new SourceTriggerValue(value.Length);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.StringLengthToVisibilityConverter2 {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
