using System;
using System.Windows;

namespace LORVIVIO.Editor.UI.Data
{
    /// <summary>
    /// Provides a converter that can be used to convert between an <see cref="Int32"/> and a
    /// <see cref="Visibility"/> value.
    /// </summary>
    public class IntegerToVisibilityConverter2 : ComparisonConverter<int, int, Visibility>
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerToVisibilityConverter2"/> class.
        /// </summary>
        public IntegerToVisibilityConverter2()
        {
            // With these defaults, positive counts are Visible and zero or negative counts are
            // Collapsed. For example, 1 gives Visible and 0 gives Collapsed.
            this.TriggerValue = 0;
            this.Operation = ComparisonConverter<int, int, Visibility>.ComparisonOperation.GreaterThan;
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
        protected override SourceTriggerValue GetTriggerTypeValueFromSource(int value)
        {
            // Every int is a valid trigger, so only the comparison decides the result.
            return new SourceTriggerValue(value);
        }
        #endregion Methods
    } // LORVIVIO.Editor.UI.Data.IntegerToVisibilityConverter2 {Class}
} // LORVIVIO.Editor.UI.Data {Namespace}
