/*
 * Wraps a single bound object in a one-item sequence so it can fill a collection-typed property. A
 * null value becomes an empty sequence rather than a sequence holding null.
 */
using System;
using System.Collections;
using System.Linq;

namespace LORVIVIO.Editor.Controls.Converters
{
    public class ObjectToEnumerableConverter : ValueConverter<Object, IEnumerable>
    {
        #region Methods
        protected override IEnumerable Convert(Object value, Object param,
            System.Globalization.CultureInfo culture)
        {
            return value == null ? Enumerable.Empty<Object>() : Enumerable.Repeat(value, 1);
        }
        #endregion // Methods

    } // LORVIVIO.Editor.Controls.Converters.ObjectToEnumerableConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
