/*
 * Joins six strings into the about window's settings text and supplies a text box whose hit test
 * reports client area, unlike the about window itself, which reports caption for every point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    internal class AboutBoxSettingsTextConverter : System.Windows.Data.IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Exactly six bound values are required; any other count throws instead of composing
            // partial text.
            if (values.Length != 6)
            {
                throw new Exception("Six parameters expected!");
            }
            // Any value that is not a string throws here, including null or
            // DependencyProperty.UnsetValue.
            if (!values.All(v => v is String))
            {
                throw new Exception("Only string parameters expected!");
            }
            IReadOnlyList<String> stringValues = values.Cast<String>().ToList();
            // The bound values must be in this order: project, tools branch, configuration name,
            // version number, build time, edition.
            return GetComposedString(
                stringValues[0],
                stringValues[1],
                stringValues[2],
                stringValues[3],
                stringValues[4],
                stringValues[5]);
        }

        public Object[] ConvertBack(Object value, System.Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private String GetComposedString(String project, String toolsBranch, String configurationName,
            String versionNumber, String buildTime, String edition)
        {
            // For example, "P", "B", "Release", "1.0", "T" and "E" give P, B, a blank line,
            // "Release 1.0", T and E, each on its own line.
            return project + Environment.NewLine
                + toolsBranch + Environment.NewLine
                + Environment.NewLine
                + configurationName + " "
                + versionNumber + Environment.NewLine
                + buildTime + Environment.NewLine
                + edition;
        }
    }

    /// <summary>
    /// Represents a text box inside the about window that stays part of the client area.
    /// </summary>
    public class RsAboutWindowTextBox : TextBox, INonClientArea
    {
        #region INonClientArea Implementation

        /// <summary>
        /// Determines where on the non-client area a specific point is.
        /// </summary>
        public NcHitTestResult HitTest(Point point)
        {
            return NcHitTestResult.Client;
        }

        #endregion // INonClientArea Implementation
    } // RsAboutWindowTextBox
} // LORVIVIO.Editor.Controls
