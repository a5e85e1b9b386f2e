using LORVIVIO.Editor.UI.Native;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Wraps the internal <see cref="System.Windows.SystemResources"/> type.
    /// </summary>
    internal class UxSystemResources
    {
        /// <summary>
        /// The windows message id that is sent when the windows theme changes.
        /// </summary>
        private const int WmThemeChanged = 0x031A;

        /// <summary>
        /// An instance to the <see cref="ResourceCache"/> class that wraps the
        /// <see cref="SystemResources.ResourceCache"/> instance.
        /// </summary>
        private readonly ResourceCache _resourceCache;

        /// <summary>
        /// The lock object that is used to control access to the themed dictionary cache.
        /// </summary>
        private readonly object _themeDictionariesLock;

        /// <summary>
        /// An instance to the <see cref="ThemeStyleCache"/> class that wraps the
        /// <see cref="SystemResources.ThemeStyleCache"/> instance.
        /// </summary>
        private readonly ThemeStyleCache _themeStyleCache;

        /// <summary>
        /// The current theme that is being used.
        /// </summary>
        private Theme _currentTheme;

        /// <summary>
        /// A value indicating whether only controls that implement
        /// <see cref="IThemeEditorFrameworkControl"/> will be styled.
        /// </summary>
        private bool _onlyThemeEditorFrameworkControls;

        /// <summary>
        /// Initializes a new instance of the <see cref="UxSystemResources"/> class.
        /// </summary>
        /// <param name="currentTheme">
        /// The theme instance that the system resources instance is initially be using.
        /// </param>
        public UxSystemResources(Theme currentTheme)
        {
            // Hooks into the internal SystemResources state so theme resources can be injected
            // into WPF's own caches and refreshed whenever Windows changes theme.
            Type type = typeof(FrameworkElement).Assembly.GetType("System.Windows.SystemResources");
            _resourceCache = new ResourceCache(type);
            _themeStyleCache = new ThemeStyleCache(type);
            // The lock is captured once here. PerformThemeChange later holds it while the themed
            // dictionaries are rebuilt.
            _themeDictionariesLock = GetLock(type);
            _currentTheme = currentTheme;

            // The hook is attached to SystemResources' own hidden window, which is what receives
            // the WM_THEMECHANGED broadcast.
            object hwnd = GetHwnd(type);
            // This instance is passed as the owner of the hook, alongside the callback.
            HwndWrapper.AddHook(hwnd, WindowProcedure, this);
        }

        /// <summary>
        /// Gets or sets a value indicating whether only controls that implement
        /// <see cref="IThemeEditorFrameworkControl"/> will be styled.
        /// </summary>
        public bool OnlyThemeEditorFrameworkControls
        {
            get { return _onlyThemeEditorFrameworkControls; }
            set
            {
                // Equal values return early, which avoids a full clear and recache when the
                // setting has not changed.
                if (_onlyThemeEditorFrameworkControls != value)
                {
                    _onlyThemeEditorFrameworkControls = value;

                    // The clear must come before the cache. Otherwise entries cached under the
                    // other mode, such as StyleResources, would remain.
                    ClearThemeResources();
                    CacheThemeResources();
                }
            }
        }

        /// <summary>
        /// Sets the current theme and refreshes the system and theme resources.
        /// </summary>
        /// <param name="theme">
        /// The theme instance that the system resources instance should now be using.
        /// </param>
        public void OnThemeChanged(Theme theme)
        {
            // The theme is stored before the refresh, because CacheThemeResources reads
            // _currentTheme.
            _currentTheme = theme;
            PerformThemeChange();
        }

        /// <summary>
        /// Returns a array containing all the dictionaries in the
        /// <see cref="System.Windows.SystemResources.Dictionaries"/> collection.
        /// </summary>
        /// <returns>
        /// An array containing all the dictionaries in the
        /// <see cref="System.Windows.SystemResources.Dictionaries"/> collection.
        /// </returns>
        private static object[] GetDictionaries()
        {
            Type type = typeof(FrameworkElement).Assembly.GetType("System.Windows.SystemResources");
            IDictionary field;
            // If the field is missing or not an IDictionary, this yields null, and the empty array
            // below is returned.
            field = GetField(type, "_dictionaries").GetValue(null) as IDictionary;
            // The values are copied to an array, so clearing dictionaries later does not iterate
            // the live internal collection.
            return (field?.Values ?? Array.Empty<object>()).Cast<object>().ToArray();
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
            return type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Returns the handle to the internal presentation source of the
        /// <see cref="System.Windows.SystemResources"/> class.
        /// </summary>
        /// <param name="type">
        /// The type object that should be used to retrieve the property from.
        /// </param>
        /// <returns>
        /// The handle to the internal presentation source of the
        /// <see cref="System.Windows.SystemResources"/> class.
        /// </returns>
        private static object GetHwnd(Type type)
        {
            // Throws a NullReferenceException if the Hwnd property is not found.
            return GetProperty(type, "Hwnd").GetValue(null);
        }

        /// <summary>
        /// Returns the lock object that is used to control access to the
        /// themed dictionary cache.
        /// </summary>
        /// <param name="type">
        /// The type object that should be used to retrieve the property from.
        /// </param>
        /// <returns>
        /// The lock object that is used to control access to the themed
        /// dictionary cache.
        /// </returns>
        private static object GetLock(Type type)
        {
            // Throws a NullReferenceException if the ThemeDictionaryLock property is not found.
            return GetProperty(type, "ThemeDictionaryLock").GetValue(null);
        }

        /// <summary>
        /// Gets the static property with the specified <paramref name="name"/>
        /// from the specified <paramref name="type"/>.
        /// </summary>
        /// <param name="name">
        /// The name of the property to return.
        /// </param>
        /// <returns>
        /// The property with the specified <paramref name="name"/>.
        /// </returns>
        private static PropertyInfo GetProperty(Type type, string name)
        {
            return type.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Invalidates the resources on all the current registered presentation
        /// sources.
        /// </summary>
        private static void InvalidateResources()
        {
            // Every presentation source is visited. UxTreeWalker skips disposed sources and
            // sources owned by another dispatcher.
            foreach (object value in PresentationSource.CurrentSources)
            {
                PresentationSource source = (PresentationSource)value;
                UxTreeWalker.InvalidateResourcesOnThemeChange(source);
            }
        }

        /// <summary>
        /// Caches the resources that are defined in the current theme.
        /// </summary>
        private void CacheThemeResources()
        {
            // Brush and colour resources are always cached. Style resources are only cached when
            // the setting is off.
            _resourceCache.Cache(_currentTheme, OnlyThemeEditorFrameworkControls);
            if (!OnlyThemeEditorFrameworkControls)
            {
                // In editor-framework-only mode, no theme styles are pushed into the framework
                // style cache either.
                _themeStyleCache.Cache(_currentTheme);
            }
        }

        /// <summary>
        /// Clears all the resource that are defined in the current theme.
        /// </summary>
        private void ClearThemeResources()
        {
            // Both caches are cleared regardless of the current mode, since either may hold
            // entries from the previous mode.
            _resourceCache.Clear();
            _themeStyleCache.Clear();
        }

        /// <summary>
        /// Handles the given <see cref="System.Windows.SystemResources.WindowThemeChangedEvent"/>.
        /// </summary>
        /// <param name="handled">
        /// A value indicating whether the windows message has been handled.
        /// </param>
        /// <returns>
        /// A intptr value representing the session.
        /// </returns>
        private IntPtr HandleWindowThemeChangedEvent(ref bool handled)
        {
            // Handling the message here means the theme refresh runs through this code path.
            PerformThemeChange();
            // Marking the message handled means the hidden window does not pass it on for further
            // processing.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Clears the system resources and theme resources defined in the
        /// <see cref="System.Windows.SystemResources.Dictionaries"/> collection, and
        /// re-caches the theme resources with any newly defined values.
        /// </summary>
        private void PerformThemeChange()
        {
            // Static framework caches are reset first, so the theme resources cached below sit on
            // top of fresh system values.
            UxSystemColours.OnThemeChanged();
            UxSystemParameters.OnThemeChanged();
            UxResourceDictionaries.OnThemeChanged();
            UxThemeWrapper.OnThemeChanged();
            UxThemeDictionaryExtension.OnThemeChanged();

            // The lock is held so that nothing reading the themed dictionaries sees them between
            // the clear and the recache.
            lock (_themeDictionariesLock)
            {
                ClearThemeResources();
                // The dictionaries are read fresh on every change, because the internal collection
                // can gain entries over time.
                UxResourceDictionaries.ClearThemeDictionaries(GetDictionaries());
                // Recaching happens after clearing the dictionaries, so the current theme's values
                // win.
                CacheThemeResources();
            }

            // Runs outside the lock. Tree invalidation is posted to each dispatcher and may call
            // back into resource lookup.
            InvalidateResources();
        }

        /// <summary>
        /// Processes windows messages.
        /// </summary>
        /// <param name="hwnd">
        /// The handle of the window.
        /// </param>
        /// <param name="msg">
        /// The windows message id.
        /// </param>
        /// <param name="wParam">
        /// The messages parameters.
        /// </param>
        /// <param name="lParam">
        /// The messages parameter.
        /// </param>
        /// <param name="handled">
        /// A value indicating whether the windows message has been handled.
        /// </param>
        /// <returns>
        /// A intptr value representing the session.
        /// </returns>
        private IntPtr WindowProcedure(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_THEMECHANGED (0x031A) is acted on. Every other message is left unhandled.
            if (msg == WmThemeChanged)
            {
                return HandleWindowThemeChangedEvent(ref handled);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Represents a thin wrapper around the <see cref="SystemResources.ResourceCache"/>
        /// instance.
        /// </summary>
        private class ResourceCache
        {
            /// <summary>
            /// The instance wrapped by this wrapper class.
            /// </summary>
            private readonly IDictionary _target;

            /// <summary>
            /// Initializes a new instance of the <see cref="ResourceCache"/> class.
            /// </summary>
            /// <param name="type">
            /// A reflected type instance that represents the <see cref="SystemResources"/>
            /// class.
            /// </param>
            public ResourceCache(Type type)
            {
                // The cast throws if the field is missing and GetCache returns null. It also
                // throws if the value is not an IDictionary.
                _target = (IDictionary)GetCache(type, "_resourceCache");
            }

            /// <summary>
            /// Caches the resources that are defined in the specified theme.
            /// </summary>
            /// <param name="theme">
            /// The theme that is being cached.
            /// </param>
            /// <param name="onlyThemeEditorFrameworkControls">
            /// A value indicating whether only controls that implement
            /// <see cref="IThemeEditorFrameworkControl"/> will be styled.
            /// </param>
            public void Cache(Theme theme, bool onlyThemeEditorFrameworkControls)
            {
                // Style resources are added after brushes and colours, so a matching key is
                // overwritten by the style.
                Cache(theme.Resources);
                if (!onlyThemeEditorFrameworkControls)
                {
                    Cache(theme.StyleResources);
                }
            }

            /// <summary>
            /// Clears the cache.
            /// </summary>
            public void Clear()
            {
                _target.Clear();
            }

            /// <summary>
            /// Returns the resource cache from the specified type using the
            /// specified name.
            /// </summary>
            /// <param name="type">
            /// A reflected type instance that represents the <see cref="SystemResources"/>
            /// class.
            /// </param>
            /// <param name="name">
            /// The name of the field to return.
            /// </param>
            /// <returns>
            /// The instance that represents the resource cache.
            /// </returns>
            private static object GetCache(Type type, string name)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
                return field?.GetValue(null);
            }

            /// <summary>
            /// Caches the resources that are defined in the specified resource
            /// collection.
            /// </summary>
            /// <param name="resources">
            /// The collection resources that should be cached.
            /// </param>
            private void Cache(ThemeResources resources)
            {
                for (int i = 0; i < resources.Count; i++)
                {
                    ThemeResource resource = resources[i];
                    // Both the brush key and the colour key are written. Writing by indexer
                    // replaces any existing entry rather than throwing on a duplicate.
                    _target[resource.BrushKey] = resource.Brush;
                    _target[resource.ColourKey] = resource.Colour;
                }
            }

            /// <summary>
            /// Caches the resources that are defined in the specified style resource
            /// collection.
            /// </summary>
            /// <param name="resources">
            /// The collection style resources that should be cached.
            /// </param>
            private void Cache(ThemeStyleResources resources)
            {
                for (int i = 0; i < resources.Count; i++)
                {
                    ThemeStyleResource resource = resources[i];
                    // Styles are keyed by the CLR type of the control, which is how implicit
                    // styles are looked up in this cache.
                    _target[resource.Key.SystemType] = resource.Style;
                }
            }
        }

        /// <summary>
        /// Represents a thin wrapper around the <see cref="SystemResources.ThemeStyleCache"/>
        /// instance.
        /// </summary>
        private class ThemeStyleCache
        {
            /// <summary>
            /// The instance wrapped by this wrapper class.
            /// </summary>
            private readonly object _target;

            /// <summary>
            /// Initializes a new instance of the <see cref="ThemeStyleCache"/> class.
            /// </summary>
            /// <param name="type">
            /// A reflected type instance that represents the <see cref="SystemResources"/>
            /// class.
            /// </param>
            public ThemeStyleCache(Type type)
            {
                // Stays null if the field is missing, in which case later Cache or Clear calls
                // throw.
                _target = GetCache(type, "_themeStyleCache");
            }

            /// <summary>
            /// Caches the resources that are defined in the specified theme.
            /// </summary>
            /// <param name="theme">
            /// The theme that is being cached.
            /// </param>
            public void Cache(Theme theme)
            {
                ThemeStyleResources resources = theme.StyleResources;
                // The indexer setter is resolved from the runtime type of the cache object,
                // because that type is not accessible at compile time.
                MethodInfo setItem = GetMethod("set_Item");

                for (int i = 0; i < resources.Count; i++)
                {
                    ThemeStyleResource resource = resources[i];
                    // Only types from the WPF framework assembly go into this cache. Styles for
                    // other control types reach WPF only through the resource cache.
                    if (resource.Key.SystemType.Assembly == typeof(FrameworkElement).Assembly)
                    {
                        Cache(setItem, resource.Key, resource.Style);
                    }
                }
            }

            /// <summary>
            /// Clears the cache.
            /// </summary>
            public void Clear()
            {
                Invoke("Clear");
            }

            /// <summary>
            /// Returns the style resource cache from the specified type using the
            /// specified name.
            /// </summary>
            /// <param name="type">
            /// A reflected type instance that represents the <see cref="SystemResources"/>
            /// class.
            /// </param>
            /// <param name="name">
            /// The name of the field to return.
            /// </param>
            /// <returns>
            /// The instance that represents the style resource cache.
            /// </returns>
            private static object GetCache(Type type, string name)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
                return field?.GetValue(null);
            }

            /// <summary>
            /// Caches the specified style in the cache using the specified method
            /// to pass in the argument that represents the style key.
            /// </summary>
            /// <param name="method">
            /// The method that should be used to store the item in the cache.
            /// </param>
            /// <param name="key">
            /// The key of the style that is being cached.
            /// </param>
            /// <param name="style">
            /// The style that is being cached.
            /// </param>
            private void Cache(MethodInfo method, DependencyObjectType key, Style style)
            {
                // The argument order is key first, then style, matching the indexer setter's
                // signature.
                method.Invoke(_target, new object[] { key, style });
            }

            /// <summary>
            /// Returns the method info for the method with the specified
            /// <paramref name="name"/> from the target instance.
            /// </summary>
            /// <param name="name">
            /// The name of the method that should be returned.
            /// </param>
            /// <returns>
            /// The method info for the method with the specified
            /// <paramref name="name"/> from the target instance.
            /// </returns>
            private MethodInfo GetMethod(string name)
            {
                // Public instance members only. The cache's Clear and set_Item are public on its
                // own internal type.
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
                return _target.GetType().GetMethod(name, flags);
            }

            /// <summary>
            /// Invokes the method with the specified <paramref name="name"/> from
            /// the target instance.
            /// </summary>
            /// <param name="name">
            /// The name of the method that should invoked.
            /// </param>
            private void Invoke(string name)
            {
                GetMethod(name).Invoke(_target, new object[] { });
            }
        }
    } // LORVIVIO.Editor.UI.Shell.Theming.UxSystemResources {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
