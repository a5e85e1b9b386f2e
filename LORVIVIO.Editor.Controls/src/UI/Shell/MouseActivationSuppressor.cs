/*
 * Stops a click on this window's main menu or toolbar from activating the window while the
 * environment reports an active window. It records the focus scope that had keyboard focus, so
 * that CommandRedirector can send commands from that click to the scope. It answers
 * WM_MOUSEACTIVATE through the FilterMessageOverride hook of WindowMessageHandler and writes into
 * the shared CommandProperties, which it clears again when the window is destroyed. One suppressor
 * per window is kept in Cache.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Shell
{
    internal class MouseActivationSuppressor : WindowMessageHandler
    {
        #region Fields
        /// <summary>
        /// Win32 values: WM_MOUSEACTIVATE asks whether a click may activate the window, and the
        /// MA_NOACTIVATE reply refuses activation without discarding the click.
        /// </summary>
        private const int MA_NOACTIVATE = 3;

        private const int WM_MOUSEACTIVATE = 33;

        private static readonly Dictionary<Window, MouseActivationSuppressor> Cache =
            new Dictionary<Window, MouseActivationSuppressor>();

        /// <summary>
        /// The window this class is attached to.
        /// </summary>
        private readonly Window _window;
        #endregion Fields

        #region Constructors
        private MouseActivationSuppressor(Window window)
            : base(window)
        {
            _window = window;
        }
        #endregion Constructors

        #region Public Methods
        public static void SetupSuppression(Window window)
        {
            EnsureInCache(window);
        }

        protected override IntPtr FilterMessageOverride(
            IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_MOUSEACTIVATE)
            {
                if (ClickedMainMenuOrToolBarItem() && IsActive())
                {
                    // A null scope still sets Redirect, but CommandRedirector then finds no target
                    // for commands from the command bar and does not redirect them.
                    CommandProperties.SetupRedirection(GetCurrentScope());
                    handled = true;
                    return new IntPtr(MA_NOACTIVATE);
                }
            }

            return IntPtr.Zero;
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
        private static void EnsureInCache(Window window)
        {
            if (!Cache.TryGetValue(window, out MouseActivationSuppressor suppressor))
            {
                MouseActivationSuppressor item = new MouseActivationSuppressor(window);
                Cache.Add(window, item);
            }
        }

        private static DependencyObject GetCurrentScope()
        {
            if (Keyboard.FocusedElement == null)
            {
                return null;
            }

            return FocusManager.GetFocusScope((DependencyObject)Keyboard.FocusedElement);
        }

        private static bool IsActive()
        {
            return UIEnvironment.Current?.ActiveWindow != null;
        }

        private bool ClickedMainMenuOrToolBarItem()
        {
            POINT cursor = NativeMethods.GetCursorPos();
            RECT bounds = NativeMethods.GetWindowRect(Source.Handle);
            double inverseDpi = _window.GetInverseDpiScale();
            // Converts the screen cursor position into a window-relative point. For example, a
            // cursor at (500, 300), a window top-left at (100, 100) and a factor of 0.8 give (320,
            // 160).
            Point offset = new Point(
                (cursor.X - bounds.Left) * inverseDpi, (cursor.Y - bounds.Top) * inverseDpi);

            return TreeNavigation.IsInsideCommandBar(_window, offset);
        }

        private void OnWindowDestoryed()
        {
            RemoveFromCache();
            // Clears the shared redirection values so that no scope recorded through this window
            // outlives it.
            CommandProperties.ResetValues();
        }

        private void RemoveFromCache()
        {
            Cache.Remove(_window);
        }
        #endregion Private Methods
    }
}
