using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORVIVIO.Editor.Controls.Helpers;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LORVIVIO.Editor.Controls.Converters
{
    /// <summary>
    /// Converts from a bitmap source to a image source that changes its colour based on the
    /// currently applied theme's menu background colour.
    /// </summary>
    public sealed class BitmapSourceThemeConverter :
        ValueConverter<BitmapSource, SolidColorBrush, bool, BitmapSource>
    {
        #region Methods
        /// <summary>
        /// When overridden in a derived class, converts the specified value to the target type.
        /// </summary>
        /// <param name="input">The bitmap source for the icon to convert.</param>
        /// <param name="background">The colour of the background the icon is placed on.</param>
        /// <param name="enabled">A value indicating whether the image should be enabled.</param>
        /// <param name="parameter">The parameter that was used to configure how the image should be displayed.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted bitmap source if one could be created or the provided value if not.</returns>
        protected override BitmapSource Convert(
            BitmapSource input, SolidColorBrush background, bool enabled, object parameter, CultureInfo culture)
        {
            if (input == null)
            {
                return null;
            }

            // && binds tighter than ||. So a missing background, or a fully transparent one while
            // enabled, returns the input untouched. A transparent background while disabled is
            // still themed.
            if (background == null || background.Color.A == 0 && enabled == true)
            {
                return input;
            }

            // The default bias is white at alpha 127 of 255; a Color passed as the parameter
            // replaces it.
            Color bias = Color.FromArgb(127, 255, 255, 255);
            if (parameter is Color)
            {
                bias = (Color)parameter;
            }

            ThemeBitmapArguments args =
                new ThemeBitmapArguments(input)
                {
                    Background = background.Color,
                    Enabled = enabled,
                    Bias = bias
                };
            return ThemeHelper.GetOrCreateThemedBitmapSource(args);
        }
        #endregion // Methods
    }
}
