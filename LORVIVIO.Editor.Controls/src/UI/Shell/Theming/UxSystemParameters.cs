using System;
using System.Reflection;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Wraps the internal <see cref="System.Windows.SystemParameters"/> type.
    /// </summary>
    internal static class UxSystemParameters
    {
        /// <summary>
        /// Invalidates the cached system resources and metrics.
        /// </summary>
        public static void OnThemeChanged()
        {
            // The type is resolved once and shared by both lookups.
            Type type = GetReflectionType();

            MethodInfo invalidateCache = GetMethod(type, "InvalidateCache");
            // Both methods are looked up before either is invoked, so a missing member fails
            // before any cache has been cleared.
            MethodInfo invalidateDerivedThemeRelatedProperties = GetMethod(type, "InvalidateDerivedThemeRelatedProperties");

            // The base cache is invalidated before the derived theme-related properties, so the
            // derived values are recomputed from fresh metrics.
            Invoke(invalidateCache);
            Invoke(invalidateDerivedThemeRelatedProperties);
        }

        /// <summary>
        /// Returns the method info object representing the method with the specified name.
        /// </summary>
        private static MethodInfo GetMethod(Type type, string name)
        {
            // Only static, non-public, parameterless methods are matched.
            return type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        }

        /// <summary>
        /// Returns the reflection type object that is wrapped by this class.
        /// </summary>
        private static Type GetReflectionType()
        {
            Type type = typeof(FrameworkElement);
            // Returns null if the internal type does not exist. GetMethod would then throw a
            // NullReferenceException.
            return type.Assembly.GetType("System.Windows.SystemParameters", false);
        }

        /// <summary>
        /// Invokes the method described by the specified method info instance.
        /// </summary>
        private static void Invoke(MethodInfo info)
        {
            // The null target is used because the method is static.
            info.Invoke(null, new object[] { });
        }
    } // LORVIVIO.Editor.UI.Shell.Theming.UxSystemParameters {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
