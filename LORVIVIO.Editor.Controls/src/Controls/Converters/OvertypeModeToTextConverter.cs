/*
 * Turns the overtype flag into a status-bar label: true gives "OVR" and false gives "INS".
 */
using System;

namespace LORVIVIO.Editor.Controls.Converters
{
    public class OvertypeModeToTextConverter : ValueConverter<bool, string>
    {
        #region Methods
        protected override string Convert(bool value, object param, System.Globalization.CultureInfo culture)
        {
            if (value)
            {
                return "OVR";
            }
            return "INS";
        }
        #endregion
    } // LORVIVIO.Editor.Controls.Converters.OvertypeModeToTextConverter {Class}
} // LORVIVIO.Editor.Controls.Converters {Namespace}
