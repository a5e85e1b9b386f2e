/*
 * Registers a window message hook on an internal WPF window wrapper through reflection: the public
 * hook's method is rebound as the internal hook delegate type, then passed to the wrapper's public
 * AddHook method on the given target object.
 */
using System.Reflection;
using System.Windows.Interop;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    internal class UxHwndWrapper
    {
        #region Methods
        public static void AddHook(object target, HwndSourceHook hook, object hookTarget)
        {
            Assembly assembly = typeof(System.Windows.Threading.Dispatcher).Assembly;
            var wrapperHook = CreateHook(assembly, hookTarget, hook);
            MethodInfo method = GetMethod(assembly, "AddHook");
            Invoke(method, target, wrapperHook);
        }

        private static System.Delegate CreateHook(Assembly assembly, object target, HwndSourceHook hook)
        {
            // Only the hook's method is reused and bound to the given target, so its signature
            // must match the internal hook type or CreateDelegate throws.
            return System.Delegate.CreateDelegate(assembly.GetType("MS.Win32.HwndWrapperHook"), target, hook.GetMethodInfo());
        }

        private static MethodInfo GetMethod(Assembly assembly, string name)
        {
            // Looks up only public instance methods.
            return assembly.GetType("MS.Win32.HwndWrapper").GetMethod(name, (BindingFlags.Instance | BindingFlags.Public));
        }

        private static void Invoke(MethodInfo info, object target, System.Delegate wrapperHook)
        {
            info.Invoke(target, new object[] { wrapperHook });
        }
        #endregion
    }
}
