using System;
using System.Reflection;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Wraps the internal <see cref="System.Windows.SystemColors"/> type.
    /// </summary>
    public static class UxSystemColours
    {
        /// <summary>
        /// Invalidates the cache of system colour brushes.
        /// </summary>
        public static void OnThemeChanged()
        {
            // Clears the cached system colour brushes, so the next lookup rebuilds them from the
            // current system colours.
            MethodInfo method = GetMethod(GetReflectionType(), "InvalidateCache");

            // A null method here means the internal member was not found, and the call fails with
            // a NullReferenceException.
            Invoke(method);
        }

        /// <summary>
        /// Returns the method info object representing the method with the specified name.
        /// </summary>
        private static MethodInfo GetMethod(Type type, string name)
        {
            // Type.EmptyTypes restricts the match to the parameterless overload, which avoids an
            // ambiguous match if overloads exist.
            return type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        }

        /// <summary>
        /// Returns the reflection type object that is wrapped by this class.
        /// </summary>
        private static Type GetReflectionType()
        {
            Type type = typeof(FrameworkElement);
            // Resolved from the same assembly as FrameworkElement, which is where the internal WPF
            // types live. A missing type yields null rather than an exception.
            return type.Assembly.GetType("System.Windows.SystemColors", false);
        }

        /// <summary>
        /// Invokes the method described by the specified method info instance.
        /// </summary>
        private static void Invoke(MethodInfo info)
        {
            info.Invoke(null, new object[0]);
        }
    } // LORVIVIO.Editor.UI.Shell.Theming.UxSystemColours {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
