using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <remarks>This is obsolete, use <see cref="ObjectEqualityConverter"/> instead.</remarks>
    [System.Obsolete("This version is obsolete, try and use ObjectEqualityConverter instead.")]
    public class ObjectsEqualConverter : ValueConverter<object, object, bool>
    {
        protected override bool Convert(object element1, object element2, object param, CultureInfo culture)
        {
            // Equality follows element1's Equals, and a null element1 equals only a null element2.
            return object.Equals(element1, element2);
        }
    }

}
