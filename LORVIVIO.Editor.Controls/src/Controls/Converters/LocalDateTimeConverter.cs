using System;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Represents a value converter that converts from a DateTime expressed in UTC time to
    /// local time.
    /// </summary>
    public class LocalDateTimeConverter : ValueConverter<DateTime, DateTime>
    {
        protected override DateTime Convert(DateTime value1, object param, System.Globalization.CultureInfo culture)
        {
            // A Local value comes back unchanged, and Unspecified is treated as UTC.
            return value1.ToLocalTime();
        }

        protected override bool PerformConversionValidation
        {
            get { return false; }
        }
    }
}
