using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Shell
{
    /// <summary>
    /// Attaches one handler per window that moves keyboard focus into the main menu when left Alt
    /// is released, and records the window as the command redirection scope so menu commands act on
    /// what had focus before.
    /// </summary>
    internal class AltRedirection : WindowMessageHandler
    {
        #region Fields
        /// <summary>
        /// The cache of the alt redirection handlers.
        /// </summary>
        private static readonly Dictionary<Window, AltRedirection> Cache =
            new Dictionary<Window, AltRedirection>();

        /// <summary>
        /// The window this class is attached to.
        /// </summary>
        private readonly Window _window;

        /// <summary>
        /// A value indicating whether the keyboard events have been hooked up already.
        /// </summary>
        private bool _eventsHookedUp;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the AltRedirection class.
        /// </summary>
        private AltRedirection(Window window)
            : base(window)
        {
            _window = window;
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Safe to call more than once for the same window; the cache and the hook flag keep a
        /// single handler and a single subscription.
        /// </summary>
        public static void SetupAltRedirection(Window window)
        {
            AltRedirection handler = EnsureInCache(window);
            handler.HookKeyboardEvents();
        }

        /// <summary>
        /// Raises the window destroyed message.
        /// </summary>
        /// <returns>
        /// Always null.
        /// </returns>
        protected override IntPtr OnWindowDestoryedOverride()
        {
            OnWindowDestoryed();
            return IntPtr.Zero;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Checks to see if the action points to an instance in the cache and if it doesn't
        /// it creates the item, adds it to the cache and returns it.
        /// </summary>
        private static AltRedirection EnsureInCache(Window window)
        {
            // The cache is keyed by window, so a second call for the same window returns the
            // existing handler instead of hooking it again.
            if (!Cache.TryGetValue(window, out AltRedirection handler))
            {
                handler = new AltRedirection(window);
                Cache.Add(window, handler);
            }

            return handler;
        }

        private static Menu FindMenuToFocus()
        {
            return UIEnvironment.Current.MainMenu;
        }

        private static bool IsAltPressed(KeyEventArgs e)
        {
            // Alt arrives as Key.System with the real key in SystemKey; only the left Alt key is
            // matched, so right Alt (AltGr on some layouts) is left alone.
            return e.Key == Key.System && e.SystemKey == Key.LeftAlt;
        }

        private static bool TryFocus(Menu menu)
        {
            if (menu == null)
            {
                return false;
            }

            // Returns false when the menu has nothing focusable, which leaves the key unhandled
            // and redirection unset.
            return menu.MoveFocus(
                new TraversalRequest(
                    FocusNavigationDirection.First));
        }

        private bool HandleAltPressed()
        {
            return HandleAltPressed(FindMenuToFocus());
        }

        private bool HandleAltPressed(Menu menu)
        {
            bool handled = TryFocus(menu);

            // Redirection is recorded only when focus actually moved into the menu, so a failed
            // move leaves the previous command target untouched.
            if (handled)
            {
                CommandProperties.SetupRedirection(_window);
            }

            return handled;
        }

        private void HandleKeyDownOnWindow(object sender, KeyEventArgs e)
        {
            if (IsAltPressed(e))
            {
                e.Handled = HandleAltPressed();
            }
        }

        private void HookKeyboardEvents()
        {
            if (!_eventsHookedUp)
            {
                _eventsHookedUp = true;
                // Subscribed to KeyUp despite the handler name, so focus moves on Alt release
                // rather than on press.
                _window.KeyUp += HandleKeyDownOnWindow;
            }
        }

        /// <summary>
        /// Unhooks and drops the cache entry so the destroyed window is not kept alive by the
        /// static dictionary, then clears any pending redirection that pointed at it.
        /// </summary>
        private void OnWindowDestoryed()
        {
            UnhookKeyboardEvents();
            RemoveFromCache();
            CommandProperties.ResetValues();
        }

        private void RemoveFromCache()
        {
            Cache.Remove(_window);
        }

        private void UnhookKeyboardEvents()
        {
            if (_eventsHookedUp)
            {
                _eventsHookedUp = false;
                _window.KeyUp -= HandleKeyDownOnWindow;
            }
        }
        #endregion Private Methods
    }
}
