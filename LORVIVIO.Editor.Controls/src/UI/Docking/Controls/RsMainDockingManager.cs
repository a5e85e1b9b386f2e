using System;
using System.Windows;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Docking.Controls.Bindings;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;
using Point = System.Windows.Point;

namespace LORVIVIO.Editor.UI.Docking.Controls
{
    /// <summary>
    /// Represents the docking manager that is intended to be used as the main manager for a application. There should
    /// only ever be one instance of this class at any given time.
    /// </summary>
    public class RsMainDockingManager : Primitives.RsDockingManager
    {
        #region Fields

        /// <summary>
        /// The private reference to the window closing handler.
        /// </summary>
        private WindowClosingHandler _windowClosingHandler;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsMainDockingManager"/> class.
        /// </summary>
        static RsMainDockingManager()
        {
            // The command bindings are registered once per type, in the static constructor, rather
            // than per instance.
            HideViewBinding.Bind();
            HideTabBinding.Bind();
            FloatViewBinding.Bind();
            DockViewBinding.Bind();

            // The callback runs whenever the window that hosts a manager changes, so the closing
            // handler can follow that window.
            UIEnvironment.AddWindowChangedCallback<RsMainDockingManager>(OnWindowChanged);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsMainDockingManager"/> class.
        /// </summary>
        public RsMainDockingManager()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Called when a new value is associated with the <see cref="UIEnvironment.WindowProperty"/> dependency 
        /// property for a specified <see cref="RsMainDockingManager"/>.
        /// </summary>
        /// <param name="source">
        /// The <see cref="RsMainDockingManager"/> whose attached dependency property has changed.
        /// </param>
        /// <param name="oldValue">
        /// The <see cref="WindowInfo"/> that was associated with the property before it changed.
        /// </param>
        /// <param name="newValue">
        /// The new <see cref="WindowInfo"/> that the attached property now has.
        /// </param>
        private static void OnWindowChanged(DependencyObject source, WindowInfo oldValue, WindowInfo newValue)
        {
            RsMainDockingManager manager = (RsMainDockingManager)source;
            // Only the old Window is passed, because only the handler attached to it has to be
            // released.
            manager.OnWindowChanged(oldValue?.Window, newValue);
        }

        private bool OnParentClosing()
        {
            // The result of Close decides whether the window may close: false keeps it open.
            return Close();
        }

        private void OnWindowChanged(Window oldWindow, WindowInfo newWindow)
        {
            // The old handler is disconnected before a new one is made, so the manager never
            // reacts to closing messages from a window it no longer lives in.
            if (oldWindow != null)
            {
                _windowClosingHandler.Disconnect();
                _windowClosingHandler = null;
            }

            if (newWindow != null)
            {
                _windowClosingHandler = new WindowClosingHandler(newWindow.Window, this);
            }

            // The owner is updated even when the new window is null.
            this.WindowManager.SetOwner(newWindow);
        }
        #endregion Methods

        #region Classes

        /// <summary>
        /// Represents the control that handles the window closing event for the associated window.
        /// </summary>
        private class WindowClosingHandler : WindowMessageHandler
        {
            #region Fields

            /// <summary>
            /// The docking manager this handler is attached to.
            /// </summary>
            private readonly RsMainDockingManager _manager;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="WindowClosingHandler"/> class to track when the
            /// specified window is going to be closed.
            /// </summary>
            /// <param name="window">The window to track.</param>
            /// <param name="manager">The manager this handler is attached to.</param>
            public WindowClosingHandler(Window window, RsMainDockingManager manager)
                : base(window)
            {
                _manager = manager;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Disconnects this handler from the associated window.
            /// </summary>
            public void Disconnect()
            {
                DisconnectFromWindow();
            }

            /// <summary>
            /// Provides class handling for system messages that are sent to the window.
            /// </summary>
            /// <param name="hwnd">The window handle.</param>
            /// <param name="msg">The system-supplied message code.</param>
            /// <param name="wParam">The wParam parameter of the message.</param>
            /// <param name="lParam">The lParam parameter of the message.</param>
            /// <param name="handled">
            /// Set to true if you want to prevent other message handlers from examining or canceling the current
            /// message; otherwise, this parameter should remain false.
            /// </param>
            /// <returns>
            /// A new value of the message return value, which depends on the message being processed.</returns>
            protected override IntPtr FilterMessageOverride(
                IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                switch (msg)
                {
                    // Only the close request is intercepted; every other message passes through
                    // untouched.
                    case NativeMessages.WM_CLOSE:
                        return HandleClosing(ref handled);
                    default:
                        return IntPtr.Zero;
                }
            }

            /// <summary>
            /// Handles the windows closing message for the provided window.
            /// </summary>
            /// <param name="handled">
            /// Set to true if you want to prevent other message handlers from examining or canceling the current
            /// message; otherwise, this parameter should remain false.
            /// </param>
            /// <returns>
            /// The <see cref="IntPtr.Zero"/> value.
            /// </returns>
            private IntPtr HandleClosing(ref bool handled)
            {
                // If the manager refuses to close, marking the message handled stops it reaching
                // the default handling, so the window stays open.
                handled = !_manager.OnParentClosing();
                return IntPtr.Zero;
            }

            #endregion Methods
        }
        #endregion Classes
    }
}
