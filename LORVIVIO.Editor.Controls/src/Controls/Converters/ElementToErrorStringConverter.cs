/*
 * Joins the validation errors that WPF reports for a UI element into one string, one error per
 * line. It returns null when the element is null or has no errors.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using LORVIVIO.Editor.Controls.Resources;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converter that retrieves all of the errors found on a UI element, one per line.
    /// </summary>
    public class ElementToErrorStringConverter : ValueConverter<UIElement, Int32, String>
    {
        #region Methods

        protected override String Convert(UIElement element, Int32 count, Object param, CultureInfo culture)
        {
            if (element == null)
                return null;

            ReadOnlyObservableCollection<ValidationError> errors = Validation.GetErrors(element);
            // With no errors the result is null rather than an empty string. A binding can
            // therefore tell "no errors" apart from an error whose text is empty.
            if (errors.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                Int32 i = 1;
                foreach (ValidationError error in errors)
                {
                    builder.Append(error.ErrorContent.ToString());
                    // A line break goes only between entries, so there is none at the end. For
                    // example, three errors give two breaks.
                    if (i != errors.Count)
                    {
                        builder.AppendLine();
                    }
                    i++;
                }

                return builder.ToString();
            }
            return null;
        }
        #endregion
    } // ElementToErrorStringConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
