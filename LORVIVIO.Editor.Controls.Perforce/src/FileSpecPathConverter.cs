using System;
using Perforce.P4;
using LORVIVIO.Editor.Controls.Converters;

namespace LORVIVIO.Editor.Controls.Perforce
{
    /// <summary>
    /// A value converter that converts a file spec to its FileName part.
    /// </summary>
    public class FileSpecPathConverter : ValueConverter<FileSpec, string>
    {
        #region Methods
        /// <summary>
        /// Converts the specified input value to the specified destination value.
        /// </summary>
        /// <param name="value">The source value.</param>
        /// <param name="param">The conversion parameter.</param>
        /// <param name="culture">The culture the value is produced in.</param>
        /// <returns>
        /// An value containing the converted value.
        /// </returns>
        protected override string Convert(FileSpec value, object param, System.Globalization.CultureInfo culture)
        {
            // A null spec yields an empty string so a null list item shows as a blank row rather
            // than failing the binding.
            if (value == null)
            {
                return String.Empty;
            }

            // Only the path is shown; any revision or label part is stripped first, so
            // "//a/b.txt#3" displays as "//a/b.txt".
            return value.StripVersion().ToString();
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Perforce.FileSpecPathConverter {Class}
} // LORVIVIO.Editor.Controls.Perforce {Namespace}
