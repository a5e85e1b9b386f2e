using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a category name to a collection of command definitions.
    /// </summary>
    internal class CategoryToDefinitionsConverter :
        ValueConverter<String, IEnumerable<CommandDefinition>>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target
        /// type.
        /// </summary>
        /// <param name="category">The category as the source type to be converted.</param>
        /// <param name="param">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.</returns>
        protected override IEnumerable<CommandDefinition> Convert(
            String category, Object param, CultureInfo culture)
        {
            // Every conversion asks SolvitraCommandManager again, since nothing is cached here,
            // and a null category is passed on unchanged.
            return SolvitraCommandManager.GetDefinitions(category);
        }
        #endregion // Methods
    }
}
