/*
 * Reaches a nested non-public type in the assembly that defines FrameworkElement through
 * reflection, then either invokes a parameterless instance method on each given object or sets a
 * static field of that type to null. Both public methods look up the type and member again on
 * every call and share no state.
 */
using System;
using System.Reflection;
using System.Windows;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Contains methods that invalidate dictionaries in the <see cref="System.Windows.SystemResources.Dictionaries"/> collection.
    /// </summary>
    internal static class UxResourceDictionaries
    {
        public static void ClearThemeDictionaries(object[] targets)
        {
            // An empty array returns before any reflection lookup; otherwise the method is found
            // once and reused for every target.
            if (targets.Length > 0)
            {
                MethodInfo method = GetMethod(GetReflectionType(), "ClearThemedDictionary");

                foreach (object target in targets)
                {
                    Invoke(method, target);
                }
            }
        }

        public static void OnThemeChanged()
        {
            FieldInfo field = GetField(GetReflectionType(), "_themedResourceName");

            Set(field);
        }

        private static FieldInfo GetField(Type type, string name)
        {
            BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            return type.GetField(name, flags);
        }

        private static MethodInfo GetMethod(Type type, string name)
        {
            // Instance flags are used because the method is invoked on each target object rather
            // than on the type.
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            return type.GetMethod(name, flags);
        }

        private static Type GetReflectionType()
        {
            Type type = typeof(FrameworkElement);
            // Passing false makes a missing type yield null instead of throwing a type-load
            // exception.
            return type.Assembly.GetType("System.Windows.SystemResources+ResourceDictionaries", false);
        }

        private static void Invoke(MethodInfo info, object target)
        {
            info.Invoke(target, new object[] { });
        }

        private static void Set(FieldInfo info)
        {
            // The null target works because the field is static; null is the value written.
            info.SetValue(null, null);
        }
    } // LORVIVIO.Editor.UI.Shell.Theming.UxResourceDictionaries {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
