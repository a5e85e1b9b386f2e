using System;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Converters
{
    /// <summary>
    /// Converts strings so that ampersands used for menu-style access keys are displayed
    /// properly.
    /// </summary>
    public class AmpersandAccessTextConverter : BindingConverter<string, string>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AmpersandAccessTextConverter" />
        /// class.
        /// </summary>
        public AmpersandAccessTextConverter()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Converts the specified value by escaping all underscores as double-underscores
        /// and then replacing all ampersands with underscores.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>
        /// The converted string.
        /// </returns>
        protected override string ConvertOverride(string value)
        {
            // Null, empty and whitespace-only strings are returned unchanged; they have no access
            // keys to convert.
            if (String.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            // Underscores are doubled first; otherwise the underscores made from ampersands would
            // be doubled too. Example: "&File_1" becomes "_File__1", displayed as "File_1" with F
            // as the access key.
            return value.Replace("_", "__").Replace("&", "_");
        }

        #endregion Methods
    } // LORVIVIO.Editor.UI.Converters.AmpersandAccessTextConverter {Class}
} // LORVIVIO.Editor.UI.Converters {Namespace}
