using System;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Shell
{
    /// <summary>
    /// Remembers where focus was inside a window when it loses Win32 focus, either a child hwnd or
    /// a WPF element, and puts it back when the window gets focus again.
    /// </summary>
    internal class FocusMessageHandle : IDisposable
    {
        #region Fields
        /// <summary>
        /// The element we restored focus to at some point
        /// </summary>
        private System.Windows.IInputElement _restoreFocus;

        /// <summary>
        /// The hwnd we restored focus to at some point
        /// </summary>
        private IntPtr _restoreFocusWindow;

        private System.Windows.Interop.HwndSource _source;
        #endregion // Fields

        #region Constructor
        public FocusMessageHandle(IntPtr handle)
        {
            _source = System.Windows.Interop.HwndSource.FromHwnd(handle);
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            ResetRestoreState();
            _source = null;
        }
        #endregion

        #region Message Procedures
        /// <summary>
        /// Handles a single window message.
        /// </summary>
        /// <param name="msg">The window message.</param>
        /// <param name="wParam">The window message parameter.</param>
        /// <param name="handled">A value indicating whether the window message was handled.</param>
        /// <returns>The result of the message processing.</returns>
        internal IntPtr WindowProcedure(int msg, IntPtr wParam, ref bool handled)
        {
            // Only WM_SETFOCUS and WM_KILLFOCUS are acted on; every other message returns zero
            // with handled left as it was.
            HandledWindowMessage message = (HandledWindowMessage)msg;
            switch (message)
            {
                case HandledWindowMessage.WM_SETFOCUS:
                    {
                        return this.HandleWindowSetFocusEvent(ref handled);
                    }

                case HandledWindowMessage.WM_KILLFOCUS:
                    {
                        return this.HandleWindowKillFocusEvent(wParam, ref handled);
                    }
            }

            return IntPtr.Zero;
        }
        #endregion

        #region Private Methods
        private static System.Windows.Interop.HwndSource GetHwndSourceContainingKeyboardFocus()
        {
            System.Windows.Media.Visual visual =
                System.Windows.Input.Keyboard.FocusedElement as System.Windows.Media.Visual;
            if (visual != null)
            {
                return
                    System.Windows.PresentationSource.FromVisual(visual)
                        as System.Windows.Interop.HwndSource;
            }

            return null;
        }

        /// <summary>
        /// Walks up the WS_CHILD chain from hWnd and returns the ancestor whose parent is hwndRoot,
        /// or zero if the chain ends at a top-level window first.
        /// </summary>
        private static IntPtr GetImmediateChildFor(IntPtr hWnd, IntPtr hwndRoot)
        {
            while (hWnd != IntPtr.Zero)
            {
                // Walk up the chain of WS_CHILD windows
                if (!NativeMethods.IsChildWindow(hWnd))
                {
                    break;
                }
                IntPtr parent = NativeMethods.GetParent(hWnd);
                if (parent == hwndRoot)
                {
                    return hWnd;
                }
                hWnd = parent;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Changes the keyboard focus to null casuing no element to have focus if the keyboward
        /// focus is inside an hwndsource other than the one this class is attached to.
        /// </summary>
        private void ClearKeyboardFocusIfInsideADifferentHwnd()
        {
            // Win32 focus is on this hwnd but WPF keyboard focus is in another source; clearing it
            // keeps the two in agreement.
            if (this.IsWin32FocusInsideOfHwndSource() &&
                !this.IsKeyboardFocusInsideOfHwndSource())
            {
                System.Windows.Input.Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Handles the window receiving keyboard focus.
        /// </summary>
        /// <returns>True if the message has been handled; otherwise false.</returns>
        private bool HandleSetFocus()
        {
            // A remembered child hwnd takes precedence over a remembered element; KillFocus stores
            // at most one of them.
            if (this._restoreFocusWindow != IntPtr.Zero)
            {
                return this.RestoreFocusToWindow();
            }
            else
            {
                return this.RestoreFocusToElement();
            }
        }

        /// <summary>
        /// Handles the window loosing focus.
        /// </summary>
        /// <param name="wParam">The Win32 focus window.</param>
        /// <param name="handled">A value indicating whether the event has been handled.</param>
        /// <returns>The result of processing the event.</returns>
        private IntPtr HandleWindowKillFocusEvent(IntPtr wParam, ref bool handled)
        {
            // State is cleared first so a stale target from an earlier focus loss is never
            // restored.
            this.ResetRestoreState();
            // When focus moves to a child hwnd of this window, that hwnd is remembered; otherwise
            // the focused WPF element inside this source is.
            if (this.ShouldHandleKillFocus(wParam) &&
                !this.SetFocusWindowToRestore(wParam))
            {
                this.SetFocusVisualToRestore();
            }

            // Left unhandled so default processing of the message still runs.
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the window receiving keyboard focus.
        /// </summary>
        /// <param name="handled">A value indicating whether the event has been handled.</param>
        /// <returns>The result of processing the event.</returns>
        private IntPtr HandleWindowSetFocusEvent(ref bool handled)
        {
            handled = this.HandleSetFocus();
            // Command enablement can depend on the focused element, so requery after focus
            // returns.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            return IntPtr.Zero;
        }

        private bool IsKeyboardFocusInsideOfHwndSource()
        {
            System.Windows.Interop.HwndSource source =
                GetHwndSourceContainingKeyboardFocus();

            // No focused visual counts as inside, so focus is not cleared when nothing has it.
            return source == null || source == _source;
        }

        private bool IsUnderHwndSource(System.Windows.Media.Visual visual)
        {
            if (visual == null)
            {
                return false;
            }
            return (System.Windows.PresentationSource.FromVisual(visual) == _source);
        }

        private bool IsWin32FocusInsideOfHwndSource()
        {
            return (NativeMethods.GetFocus() == _source.Handle);
        }

        private void ResetRestoreState()
        {
            _restoreFocusWindow = IntPtr.Zero;
            _restoreFocus = null;
        }

        private System.Windows.Media.Visual ResolveVisualAgainstSource(
            System.Windows.Media.Visual visual)
        {
            if (!IsUnderHwndSource(visual))
            {
                // Falls back to the root visual when the remembered element is gone from this
                // source, so focus still lands in the window.
                visual = _source.RootVisual;
            }

            return visual;
        }

        private bool RestoreFocusToElement()
        {
            System.Windows.Media.Visual visual = _restoreFocus as System.Windows.Media.Visual;
            _restoreFocus = null;
            if (visual != null)
            {
                this.SetFocus(visual);
            }

            // Always reports handled, even with nothing to restore.
            return true;
        }

        private bool RestoreFocusToWindow()
        {
            IntPtr restoreFocus = _restoreFocusWindow;
            _restoreFocusWindow = IntPtr.Zero;
            NativeMethods.SetFocus(restoreFocus);
            return true;
        }

        /// <summary>
        /// Sets the focus to the visual.
        /// </summary>
        private void SetFocus(System.Windows.Media.Visual visual)
        {
            SetKeyboardFocusToVisual(visual);
            this.ClearKeyboardFocusIfInsideADifferentHwnd();
        }

        private void SetFocusVisualToRestore()
        {
            System.Windows.Media.Visual focusedElement =
                    System.Windows.Input.Keyboard.FocusedElement as System.Windows.Media.Visual;
            if (focusedElement != null)
            {
                SetFocusVisualToRestoreIfInsideOfHwndSource(focusedElement);
            }
        }

        private void SetFocusVisualToRestoreIfInsideOfHwndSource(
            System.Windows.Media.Visual focused)
        {
            if (System.Windows.PresentationSource.FromVisual(focused)
                as System.Windows.Interop.HwndSource == _source)
            {
                _restoreFocus = focused as System.Windows.IInputElement;
            }
        }

        private bool SetFocusWindowToRestore(IntPtr receivedFocus)
        {
            _restoreFocusWindow = GetImmediateChildFor(
                receivedFocus, _source.Handle);
            return _restoreFocusWindow != IntPtr.Zero;
        }

        private void SetKeyboardFocusToVisual(System.Windows.Media.Visual visual)
        {
            visual = ResolveVisualAgainstSource(visual);
            System.Windows.Input.Keyboard.Focus(visual as System.Windows.IInputElement);
        }

        private bool ShouldHandleKillFocus(IntPtr receivedFocus)
        {
            // wParam is the window gaining focus; losing focus to this same hwnd is ignored.
            return (receivedFocus != _source.Handle);
        }
        #endregion // Private Methods

        #region I/O Structures
        private enum HandledWindowMessage : uint
        {
            /// <summary>
            /// Win32 message ids for gaining and losing focus.
            /// </summary>
            WM_SETFOCUS = 0x0007,
            WM_KILLFOCUS = 0x0008
        }
        #endregion // I/O Structures
    }
}
