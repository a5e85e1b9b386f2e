using System;
using System.Collections.Generic;
using System.Windows;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Shell
{
    /// <summary>
    /// Keeps one focus restoring hook per window, added when the window loads and removed when it
    /// is destroyed.
    /// </summary>
    internal class FocusRestorer
    {
        #region Fields
        private readonly Dictionary<Window, Handler> _cache;
        #endregion

        #region Constructors
        public FocusRestorer()
        {
            _cache = new Dictionary<Window, Handler>();
        }
        #endregion

        #region
        public void OnWindowDestroyed(Window window)
        {
            Handler hander;
            if (_cache.TryGetValue(window, out hander))
            {
                hander.Destroy();
                _cache.Remove(window);
            }
        }

        public void OnWindowLoaded(WindowLoadedEventArgs args)
        {
            Handler hander;
            // A window already in the cache keeps its first handler, so loading it twice does not
            // add a second hook.
            if (!_cache.TryGetValue(args.Window, out hander))
            {
                hander = new Handler(args.Handle);
                _cache.Add(args.Window, hander);
            }
        }
        #endregion

        #region Inner Classes
        private class Handler
        {
            #region Fields
            private readonly FocusMessageHandle _focusHandler;

            private readonly IntPtr _source;

            /// <summary>
            /// The window procedure hook that forwards the focus messages to the focus handler.
            /// </summary>
            private readonly WindowProcHook _windowProcedureHook;
            #endregion

            #region Constructors
            public Handler(IntPtr source)
            {
                _source = source;
                _focusHandler = new FocusMessageHandle(source);
                // The delegate is kept in a field so the same instance can be passed to RemoveHook
                // and is not collected while the native side still references it.
                _windowProcedureHook = WindowProcedure;
                NativeMethods.AddHook(source, _windowProcedureHook);
            }
            #endregion

            #region Methods
            public void Destroy()
            {
                // The hook is removed before the focus handler is disposed, so no message reaches
                // a disposed handler.
                NativeMethods.RemoveHook(_source, _windowProcedureHook);
                _focusHandler.Dispose();
            }

            /// <summary>
            /// Window procedure implementation for this window handler.
            /// </summary>
            /// <param name="hWnd">The target window.</param>
            /// <param name="msg">The window message.</param>
            /// <param name="wParam">The first message parameter.</param>
            /// <param name="lParam">The second message parameter</param>
            /// <param name="handled">A value indicating whether the message has been handled.</param>
            /// <returns>A result from message processing.</returns>
            private IntPtr WindowProcedure(
                IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                return _focusHandler.WindowProcedure(msg, wParam, ref handled);
            }
            #endregion
        }
        #endregion
    }
}
