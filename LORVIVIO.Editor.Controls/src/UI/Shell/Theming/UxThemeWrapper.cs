using System;
using System.Reflection;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Wraps the internal <see cref="MS.Win32.UxThemeWrapper"/> type.
    /// </summary>
    internal static class UxThemeWrapper
    {
        /// <summary>
        /// Invalidates the wrapper metrics.
        /// </summary>
        public static void OnThemeChanged()
        {
            // Forces the wrapper to recompute its theme state. The name and colour are cleared,
            // and the theme is marked active.
            Type type = typeof(FrameworkElement).Assembly.GetType("MS.Win32.UxThemeWrapper");

            // Writing true assumes a themed session. The value is not re-queried here.
            Set(GetField(type, "_isActive"), true);
            // A null name and colour make the wrapper fetch fresh values on the next access.
            Set(GetField(type, "_themeName"), null);
            Set(GetField(type, "_themeColor"), null);
        }

        /// <summary>
        /// Gets the static field with the specified <paramref name="name"/> from
        /// the specified <paramref name="type"/>.
        /// </summary>
        /// <param name="name">
        /// The name of the field to return.
        /// </param>
        /// <returns>
        /// The field with the specified <paramref name="name"/>.
        /// </returns>
        private static FieldInfo GetField(Type type, string name)
        {
            // If a field is not found, Set is passed null and throws.
            return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Sets the field represented by the specified info with the specified value.
        /// </summary>
        private static void Set(FieldInfo info, object value)
        {
            info.SetValue(null, value);
        }
    } // LORVIVIO.Editor.UI.Shell.Theming.UxThemeWrapper {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
