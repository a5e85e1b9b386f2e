/*
 * Tracks the current theme and builds the style dictionaries that carry it. It follows the
 * operating system's light or dark setting until a theme is set explicitly. The OS watcher is
 * started and stopped by EnableTheming, SetCurrentTheme and the count of shown windows. OS change
 * notices are queued onto the dispatcher and then resynced. After construction, theme changes go
 * through SetThemeCore, which rebuilds CurrentResources and raises ThemeChanged only while
 * Enabled. Callers place dictionaries into their own resources with MergeThemeStyleResources and
 * take them out with RemoveThemeResources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace LORVIVIO.Editor.UI.Shell.Theming
{
    /// <summary>
    /// Manager class for managing the resource dictionaries that are passed around the view classes
    /// </summary>
    internal class ThemeManager
    {
        #region Fields
        private readonly Dispatcher _dispatcher;
        private readonly WindowsTheme _windowsTheme;
        /// <summary>
        /// Set by SetCurrentTheme and never cleared in this class, after which EnableTheming and
        /// OnWindowShown no longer start the watcher.
        /// </summary>
        private bool _usingCustomTheme;
        /// <summary>
        /// Number of shown windows. Watching starts when it reaches 1 and stops when it reaches 0.
        /// </summary>
        private int _windowsThemeWatcherCount;
        #endregion // Fields

        #region Constructor(s)
        public ThemeManager(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            AvailableThemes = new AvailableThemes();
            _windowsTheme = new WindowsTheme();
            _windowsTheme.ThemeChanged += OnWindowsThemeChanged;

            // Enabled is still false, so this only records the theme: no dictionary is built and
            // no event is raised.
            CurrentTheme = GetWindowsTheme();
        }
        #endregion // Constructor(s)

        #region Events 
        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;
        #endregion // Events 

        #region Properties
        public AvailableThemes AvailableThemes { get; }

        public ResolvedThemeResourceDictionary CurrentResources { get; private set; }

        public Theme CurrentTheme { get; private set; }

        public bool Enabled { get; private set; }

        public bool OnlyThemeEditorFrameworkControls { get; set; }
        #endregion // Properties

        #region Methods
        public void DisableTheming()
        {
            // Only clears the flag. CurrentResources, dictionaries already merged elsewhere and
            // the watcher are left as they are.
            if (Enabled && _windowsTheme != null)
            {
                Enabled = false;
            }
        }

        public void EnableTheming()
        {
            if (!Enabled)
            {
                Enabled = true;
                // Rebuilds the dictionary and raises ThemeChanged even when the theme object is
                // unchanged, so listeners receive resources that were not built while theming was
                // disabled.
                SetThemeCore(CurrentTheme);

                if (!_usingCustomTheme)
                {
                    _windowsTheme.StartWatching();
                }
            }
        }

        /// <summary>
        /// Replaces the theme style dictionaries merged into the supplied dictionary with one for the supplied theme.
        /// </summary>
        public void MergeThemeStyleResources(ResourceDictionary target, Theme theme)
        {
            // Matching uses reference equality on Theme. When a merged dictionary already belongs
            // to this theme, the method returns with nothing changed. Otherwise every theme
            // dictionary is first collected, because the collection cannot change while it is
            // being enumerated.
            List<ResourceDictionary> removed = new List<ResourceDictionary>();
            foreach (var dictionary in target.MergedDictionaries)
            {
                if (dictionary is ResolvedThemeResourceDictionary o)
                {
                    if (o.Theme == theme)
                    {
                        return;
                    }

                    removed.Add(dictionary);
                }
            }

            // Adding the new dictionary before removing the old ones keeps a theme dictionary
            // merged throughout. When disabled, the old ones are still removed and none is added.
            if (Enabled)
            {
                target.MergedDictionaries.Add(CreateStyleDictionary(theme));
            }

            foreach (ResourceDictionary remove in removed)
            {
                target.MergedDictionaries.Remove(remove);
            }
        }

        public void OnWindowDestroyed()
        {
            // Unlike OnWindowShown, this updates the watcher even when a custom theme is in use.
            --_windowsThemeWatcherCount;
            OnWindowThemeWatcherCountChanged();
        }

        public void OnWindowShown()
        {
            ++_windowsThemeWatcherCount;

            if (!_usingCustomTheme)
            {
                OnWindowThemeWatcherCountChanged();
            }
        }

        public void RemoveThemeResources(ResourceDictionary dictionary)
        {
            // Matches are collected first and removed afterwards, since MergedDictionaries cannot
            // change during enumeration.
            List<ResourceDictionary> removed = new List<ResourceDictionary>();
            foreach (var d in dictionary.MergedDictionaries)
            {
                if (d is ResolvedThemeResourceDictionary)
                {
                    removed.Add(d);
                }
            }

            foreach (ResourceDictionary remove in removed)
            {
                dictionary.MergedDictionaries.Remove(remove);
            }
        }

        public bool SetCurrentTheme(Theme theme)
        {
            // Any explicit call, even one passing the current theme, stops following the OS
            // setting.
            _usingCustomTheme = true;

            _windowsTheme.StopWatching();

            // Reference comparison. Returns true whenever the theme changes, even while disabled,
            // because SetThemeCore records the theme either way.
            if (theme != CurrentTheme)
            {
                SetThemeCore(theme);
                return true;
            }

            return false;
        }

        private ResolvedThemeResourceDictionary CreateStyleDictionary(Theme theme)
        {
            ResolvedThemeResourceDictionary dictionary = new ResolvedThemeResourceDictionary(theme);
            // With OnlyThemeEditorFrameworkControls set, the dictionary stays empty but is still
            // tagged with the theme, so merging and removal treat it like any other.
            if (!OnlyThemeEditorFrameworkControls)
            {
                ThemeStyleResources themeStyleResources = theme.StyleResources;
                for (int i = 0; i < themeStyleResources.Count; i++)
                {
                    var resource = themeStyleResources[i];
                    // Keyed by the control's Type, which makes each entry an implicit style for
                    // every control of that type in scope.
                    dictionary.Add(resource.Key.SystemType, resource.Style);
                }
            }

            return dictionary;
        }

        private Theme GetWindowsTheme()
        {
            // Any OS setting other than light maps to the dark theme.
            if (!_windowsTheme.UsesLightTheme)
            {
                return AvailableThemes.DarkTheme;
            }
            
            return AvailableThemes.LightTheme;
        }

        private void OnWindowsThemeChanged(object sender, EventArgs e)
        {
            // BeginInvoke makes the sync run later on the dispatcher's thread, whichever thread
            // raised the notification.
            _dispatcher.BeginInvoke((Action)SyncCurrentThemeToWindows, DispatcherPriority.Normal);
        }

        private void OnWindowThemeWatcherCountChanged()
        {
            // Exact comparisons: only counts of 1 and 0 call the watcher, and every other count
            // leaves it unchanged.
            if (_windowsThemeWatcherCount == 1)
            {
                _windowsTheme.StartWatching();
            }
            else if (_windowsThemeWatcherCount == 0)
            {
                _windowsTheme.StopWatching();
            }
        }

        private void SetThemeCore(Theme theme)
        {
            CurrentTheme = theme;

            if (Enabled)
            {
                // Kept so that handlers receive both the old and the new dictionaries in the
                // event.
                ResourceDictionary old = CurrentResources;

                CurrentResources = CreateStyleDictionary(theme);
                ThemeChanged?.Invoke(this, new ThemeChangedEventArgs(theme, old, CurrentResources));
            }
        }

        private void SyncCurrentThemeToWindows()
        {
            Theme newTheme = GetWindowsTheme();
            // Skipped when the OS setting maps to the theme already current, so no rebuild or
            // event happens.
            if (newTheme != CurrentTheme)
            {
                SetThemeCore(newTheme);
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Shell.Theming.ThemeManager {Class}
} // LORVIVIO.Editor.UI.Shell.Theming {Namespace}
