using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Determines whether the third argument to a datagrid's alternation row style trigger is valid or not.
    /// </summary>
    public sealed class DataGridAlternationIndexValidConverter : ValueConverter<int, int, bool>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target type.
        /// </summary>
        /// <param name="value1">The alternation count for the groups.</param>
        /// <param name="value2">The index for the item.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>True if the alternation count is larger than 0 and the row is an alternation; otherwise false.</returns>
        protected override bool Convert(int value1, int value2, object param, CultureInfo culture)
        {
            // A count of 0 means no alternation; it must return false here, or an index of -1
            // would match 0 - 1.
            if (value1 == 0)
            {
                return false;
            }

            // True only for the last index of each cycle: a count of 3 matches index 2.
            return value1 - 1 == value2;
        }
        #endregion
    } // DataGridAlternationIndexValidConverter
} // LORVIVIO.Editor.Controls.Converters
