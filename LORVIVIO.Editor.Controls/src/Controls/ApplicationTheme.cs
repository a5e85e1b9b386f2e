using System.ComponentModel;
using LORVIVIO.Base.Attributes;
using LORVIVIO.Editor.Controls.Converters;
using LORVIVIO.Editor.Controls.Themes;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the themes the application can be displayed with.
    /// </summary>
    [TypeConverter(typeof(EnumDisplayNameTypeConverter))]
    public enum ApplicationTheme
    {
        /// <summary>
        /// The light theme.
        /// </summary>
        [FieldDisplayName("Light")]
        [ThemeRelativePath("Themes/theme.light.xaml")]
        Light = 0,

        /// <summary>
        /// The alternative light theme.
        /// </summary>
        [FieldDisplayName("Light Alternative")]
        [ThemeRelativePath("Themes/theme.lightalternative.xaml")]
        LightAlternative = 1,

        /// <summary>
        /// The dark theme.
        /// </summary>
        [FieldDisplayName("Dark")]
        [ThemeRelativePath("Themes/theme.dark.xaml")]
        Dark = 2,

        /// <summary>
        /// The alternative dark theme.
        /// </summary>
        [FieldDisplayName("Dark Alternative")]
        [ThemeRelativePath("Themes/theme.darkalternative.xaml")]
        DarkAlternative = 3,
    } // LORVIVIO.Editor.Controls.ApplicationTheme {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
