using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Wraps the internal <see cref="System.Windows.TreeWalkHelper"/> type.
    /// </summary>
    internal static class UxTreeWalker
    {
        /// <summary>
        /// Queues the tree refresh on the current thread's dispatcher. It does nothing if that
        /// thread has no dispatcher, or if the source is null or disposed.
        /// </summary>
        public static void InvalidateResourcesOnThemeChange(PresentationSource source)
        {
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (source == null || dispatcher == null || source.IsDisposed)
            {
                return;
            }

            // Only sources that belong to the calling thread's dispatcher are refreshed. Sources
            // on other UI threads are skipped.
            if (source.Dispatcher == dispatcher)
            {
                // This binds to the private object overload, not to this method. It runs later at
                // Normal priority and re-checks IsDisposed.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<object>(InvalidateResourcesOnThemeChange), source);
            }
        }

        /// <summary>
        /// Returns the object that represents the static property with the specified name
        /// from the windows theme resource change info class.
        /// </summary>
        private static object GetChangedInfo(Type type, string name)
        {
            PropertyInfo property = type.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic);
            // Returns null if the property is absent. That null is then passed to
            // OnResourcesChanged as the change info.
            return property?.GetValue(null);
        }

        /// <summary>
        /// Gets a tuple object containing instance to the
        /// windows theme resource change info object for both the system colors or
        /// system settings and the theme change info.
        /// </summary>
        private static Tuple<object, object> GetChangedInfos()
        {
            Type type = typeof(FrameworkElement).Assembly.GetType("System.Windows.ResourcesChangeInfo");
            object infoSys = GetChangedSystemInfo(type);
            object infoTheme = GetChangedThemeInfo(type);

            return Tuple.Create(infoSys, infoTheme);
        }

        /// <summary>
        /// Returns the object that represents the static property for the system colours or
        /// settings change from the windows theme resource change info class.
        /// </summary>
        private static object GetChangedSystemInfo(Type type)
        {
            return GetChangedInfo(type, "SysColorsOrSettingsChangeInfo");
        }

        /// <summary>
        /// Returns the object that represents the static property for the theme change
        /// from the windows theme resource change info class.
        /// </summary>
        private static object GetChangedThemeInfo(Type type)
        {
            return GetChangedInfo(type, "ThemeChangeInfo");
        }

        /// <summary>
        /// Gets the method responsible for handling the a on resource changed event.
        /// </summary>
        private static MethodInfo GetMethod()
        {
            Type type = typeof(FrameworkElement).Assembly.GetType("System.Windows.TreeWalkHelper");
            return GetMethod(type);
        }

        /// <summary>
        /// Gets the method responsible for handling the a on resource changed event.
        /// </summary>
        private static MethodInfo GetMethod(Type type)
        {
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            return type.GetMethod("OnResourcesChanged", flags);
        }

        /// <summary>
        /// Invalidates the resources on the target presentation source.
        /// </summary>
        private static void InvalidateResources(PresentationSource source)
        {
            // The source may have been disposed between queueing and running, so disposal is
            // checked again.
            if (!source.IsDisposed)
            {
                FrameworkElement element = source.RootVisual as FrameworkElement;
                // Root visuals that are not FrameworkElements are left untouched.
                if (element != null)
                {
                    InvalidateResources(element);
                }
            }
        }

        /// <summary>
        /// Invalidates the resources for the elements the descend from the specified root.
        /// </summary>
        private static void InvalidateResources(FrameworkElement rootElement)
        {
            Tuple<object, object> changeInfos = GetChangedInfos();
            // The argument arrays are built once and only their first slot is swapped for each
            // element. The trailing true is passed unchanged to every call.
            object[] paramsSys = { null, changeInfos.Item1, true };
            object[] paramsTheme = { null, changeInfos.Item2, true };
            MethodInfo info = GetMethod();
            // Each descendant receives both the system-settings change and the theme change, in
            // that order.
            foreach (FrameworkElement element in TreeNavigation.GetVisualOrLogicalDescendents<FrameworkElement>(rootElement))
            {
                paramsSys[0] = element;
                paramsTheme[0] = element;
                info.Invoke(null, paramsSys);
                info.Invoke(null, paramsTheme);
            }
        }

        /// <summary>
        /// Invalidates the resources on the specified presentation source when the theme has changed.
        /// </summary>
        private static void InvalidateResourcesOnThemeChange(object arg)
        {
            InvalidateResources((PresentationSource)arg);
        }
    } // LORVIVIO.Editor.UI.Shell.Theming.UxTreeWalker {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
