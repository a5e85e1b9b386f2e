using System;
using System.Reflection;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Wraps the internal <see cref="System.Windows.ThemeDictionaryExtension"/> type.
    /// </summary>
    internal static class UxThemeDictionaryExtension
    {
        public static void OnThemeChanged()
        {
            // Resets the ThemeDictionaryExtension's static state, so theme dictionary URIs are
            // re-resolved for the new theme.
            MethodInfo info = GetMethod(GetReflectionType(), "OnThemeChanged");

            Invoke(info);
        }

        /// <summary>
        /// Returns the method info object representing the method with the specified name.
        /// </summary>
        private static MethodInfo GetMethod(Type type, string name)
        {
            // Matches only the static, non-public, parameterless overload.
            return type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        }

        /// <summary>
        /// Returns the reflection type object that is wrapped by this class.
        /// </summary>
        private static Type GetReflectionType()
        {
            Type type = typeof(FrameworkElement);
            // Returns null if the internal type is absent, and the lookup above then throws.
            return type.Assembly.GetType("System.Windows.ThemeDictionaryExtension", false);
        }

        /// <summary>
        /// Invokes the method described by the specified method info instance.
        /// </summary>
        private static void Invoke(MethodInfo info)
        {
            info.Invoke(null, new object[] { });
        }
    } // LORVIVIO.Editor.UI.Shell.Theming.UxThemeDictionaryExtension {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
