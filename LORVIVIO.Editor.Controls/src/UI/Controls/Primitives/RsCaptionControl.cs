using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Native;
using LORVIVIO.Editor.UI.Shell;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Provides a custom caption control that is used through the
    /// <see cref="LORVIVIO.Editor.View.ChromedWindow"/> to fix HitTest issues that the standard
    /// solutions provide.
    /// </summary>
    public class RsCaptionControl : System.Windows.Controls.ContentControl
    {
        #region Fields
        /// <summary>
        /// The private object used to intercept the messages sent to the parent window.
        /// </summary>
        private readonly WindowProcHook _windowProcedureHook;
        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="RsCaptionControl"/> class.
        /// </summary>
        static RsCaptionControl()
        {
            // Every instance is notified when the parent window it is placed in changes, so hooks
            // can be moved from the old window handle to the new one.
            UIEnvironment.AddWindowChangedCallback<RsCaptionControl>(OnWindowChanged);

            // Without this override the control would keep the ContentControl style and never pick
            // up its own default template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsCaptionControl>();
        }

        public RsCaptionControl()
        {
            // The delegate is created once and kept in a field so the exact same instance can be
            // handed to both AddHook and RemoveHook.
            this._windowProcedureHook = new WindowProcHook(this.WindowProcedure);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Determines whether the code at the specified position hit the
        /// <see cref="RsCaptionControl"/> or a class that derives from <see cref="Control"/>
        /// inside the <see cref="RsCaptionControl"/> visual tree.
        /// </summary>
        /// <param name="hit">The item to test.</param>
        /// <returns>
        /// <c>true</c> for any items hit that isn't a <see cref="TextBlock"/>, but is within a
        /// <see cref="Control"/> instance; otherwise <c>false</c>.
        /// </returns>
        protected bool IsInsideControl(DependencyObject hit)
        {
            // The walk stops at this control, so only elements between the hit element and the
            // caption control are examined.
            for (DependencyObject parent = hit; parent != null && parent != this; parent = parent.GetVisualOrLogicalParent())
            {
                TextBlock textBlock = parent as TextBlock;
                // A text block that opts out of hit testing leaves that point as caption, so the
                // window can still be dragged by its label.
                if (textBlock != null && !textBlock.IsHitTestVisible)
                {
                    return false;
                }

                // A nested caption control counts as caption area rather than as a control that
                // blocks dragging.
                if (parent is RsCaptionControl)
                {
                    return false;
                }

                // The first Control found on the way up claims the point, so buttons and other
                // interactive content keep receiving mouse input.
                if (parent is Control)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Called when the parent window has been attached to the
        /// <see cref="RsCaptionControl"/>. The message is intercepted through the parent
        /// window.
        /// </summary>
        /// <param name="handle">
        /// The window handle for the window that got attached.
        /// </param>
        protected virtual void OnParentWindowAttachedOverride(IntPtr handle)
        {
        }

        /// <summary>
        /// Called when the parent window has received a native OS message.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="msg">The native message.</param>
        /// <param name="wParam">Additional message information.</param>
        /// <param name="lParam">Additional message information.</param>
        /// <param name="handled">Indicates whether the message was processed.</param>
        /// <returns>
        /// The data to return if the message was successfully processed; otherwise the
        /// default value for the document type.
        /// </returns>
        protected virtual IntPtr WindowProcedureOverride(
            IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            // Zero with handled left false lets the message continue to the default window
            // procedure.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Given the specified screen point, this method creates an applicable WParam for
        /// window messages.
        /// </summary>
        /// <param name="point">The screen point to create the param from.</param>
        /// <returns>A representation of the specified point as a WParam type.</returns>
        private static IntPtr MakeParam(POINT point)
        {
            // X = LOWORD; Y = HIWORD
            return new IntPtr((point.X & 0xFFFF) | (point.Y << 16));
        }

        /// <summary>
        /// Called when the parent window for the current template has changed.
        /// </summary>
        /// <param name="source">The object this property is being called on.</param>
        /// <param name="oldValue">The value of the old element.</param>
        /// <param name="newValue">The value of the new element.</param>
        private static void OnWindowChanged(
            DependencyObject source,
            WindowInfo oldValue,
            WindowInfo newValue)
        {
            // The callback is registered only for this type, so the cast matches the registration.
            RsCaptionControl @this = (RsCaptionControl)source;
            @this.OnWindowChanged(oldValue, newValue);
        }

        /// <summary>
        /// Attaches the hook to the specified parent window so that the caption control can
        /// intercept the windows messages.
        /// </summary>
        /// <param name="handle">The window handle to attach to.</param>
        private void AttachParentWindow(IntPtr handle)
        {
            // Derived classes are told about the handle before the hook is installed.
            this.OnParentWindowAttachedOverride(handle);
            NativeMethods.AddHook(handle, this._windowProcedureHook);
        }

        /// <summary>
        /// Removes the hook to the specified parent window so that the caption control no
        /// longer can intercept the windows messages.
        /// </summary>
        /// <param name="hWnd">The window handle to detach from.</param>
        private void DettachParentWindow(IntPtr hWnd)
        {
            NativeMethods.RemoveHook(hWnd, this._windowProcedureHook);
        }

        /// <summary>
        /// Gets the point relative to this <see cref="RsCaptionControl"/> instance that
        /// corresponds to the current mouse cursor position.
        /// </summary>
        /// <returns>The relative point.</returns>
        private Point GetRelativePointOfCursor()
        {
            // The cursor position is in screen pixels; PointFromScreen turns it into this
            // control's device independent coordinates.
            POINT cursorPos = NativeMethods.GetCursorPos();
            return this.PointFromScreen(new Point(cursorPos.X, cursorPos.Y));
        }

        /// <summary>
        /// Returns the first child of this <see cref="RsCaptionControl"/> instance, which
        /// is the root visual for its template if it has one.
        /// </summary>
        /// <returns>The root <see cref="Visual"/> for the current template.</returns>
        private DependencyObject GetTemplateChild()
        {
            // A control whose template has not been applied has no visual children, and the method
            // then returns null.
            if (this.VisualChildrenCount <= 0)
            {
                return null;
            }

            return this.GetVisualChild(0);
        }

        /// <summary>
        /// Handles the WM_DESTROY message to detach this <see cref="RsCaptionControl"/>
        /// instance from the specified window.
        /// </summary>
        /// <param name="hWnd">The handle to the window being destroyed.</param>
        /// <returns>
        /// The result of the message processing, which is <c>0</c> for this message.
        /// </returns>
        private IntPtr HandleWindowDestroyEvent(IntPtr hWnd)
        {
            // The hook is removed while the handle is still valid so that no messages reach this
            // control after the window has gone.
            this.DettachParentWindow(hWnd);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the WM_NCHITTEST respond tests by confirming that the mouse cursor is
        /// inside the window title bar and not over any child controls.
        /// </summary>
        /// <param name="handled">
        /// A value indicating whether this message has been handled.
        /// </param>
        /// <returns>
        /// A value specifying the part of the window that the cursor is in.
        /// </returns>
        private IntPtr HandleWindowNonClientHitTestEvent(ref bool handled)
        {
            // Only handle hit tests when within this control and not over something as
            // specific as a text block we have specified isn't hit test visible.
            if (PresentationSource.FromVisual(this) == null)
            {
                // A control that is not connected to a presentation source cannot map screen
                // points, so the message is left to default handling.
                return IntPtr.Zero;
            }

            Point relative = this.GetRelativePointOfCursor();
            // The bounds checks are inclusive at the far edges, so a point exactly at ActualWidth
            // or ActualHeight still counts as inside.
            if (relative.X < 0 || relative.X > this.ActualWidth)
            {
                return IntPtr.Zero;
            }

            if (relative.Y < 0 || relative.Y > this.ActualHeight)
            {
                return IntPtr.Zero;
            }

            // Hit testing from the window root finds elements drawn over the caption as well as
            // those inside it; this control is the fallback when no window ancestor exists.
            Visual parent = this.GetVisualAncestor<Window>();
            Point hitPoint = relative;
            if (parent == null)
            {
                parent = this;
            }
            else
            {
                hitPoint = this.TransformToAncestor(parent).Transform(relative);
            }

            DependencyObject hit = parent.GetElementHit(hitPoint);
            // A hit on the template root is treated as caption even when that root is itself a
            // Control.
            if (hit != this.GetTemplateChild() && this.IsInsideControl(hit))
            {
                return IntPtr.Zero;
            }

            // Mark this as passed - meaning we want to handle the rest of the
            // process in the title bar section i.e. dragging the window etc.
            handled = true;
            // HTCAPTION makes the system treat the point as title bar, which gives dragging,
            // double-click to maximize and snapping.
            return new IntPtr((int)WindowHitTestValues.HTCAPTION);
        }

        /// <summary>
        /// Handles the WM_NCRBUTTONDOWN, WM_NCRBUTTONUP and WM_NCRBUTTONDBLCLK messages by
        /// re-raising them to the client area of the specified window.
        /// </summary>
        /// <param name="hWnd">The handle to the window that received the message.</param>
        /// <param name="msg">The message type.</param>
        /// <param name="lParam">Additional parameters used for context.</param>
        /// <param name="handled">
        /// A value indicating whether this message has been handled.
        /// </param>
        /// <returns>
        /// The result of the message processing, which is <c>0</c> for this message.
        /// </returns>
        private IntPtr HandleWindowNonClientRightButtonEvent(
            IntPtr hWnd,
            int msg,
            IntPtr lParam,
            ref bool handled)
        {
            // The right-button message is passed on as a client-area message, so the control under
            // the cursor can show its own context menu.
            this.ReRaiseMouseMessage(hWnd, msg, lParam);

            // We also mark it as handled as this instance is handling the right mouse
            // clicks - this allows us to re-raise the event at the point when it is
            // clicked. Before this event was being handled by the DWM due to the
            // resizing borders causing it to be picked up as part of the chrome.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Called when the parent window has changed - removes the handlers/hooks from
        /// the value passed as the old value and attaches new handlers/hooks to the
        /// value passed as the new value.
        /// </summary>
        /// <param name="oldValue">The value of the old window.</param>
        /// <param name="newValue">The value of the new window.</param>
        private void OnWindowChanged(WindowInfo oldValue, WindowInfo newValue)
        {
            if (oldValue != null)
            {
                // The old window is detached first so that a control moved between windows never
                // leaves a hook on both of them.
                this.DettachParentWindow(oldValue.Handle);
            }

            if (newValue != null)
            {
                this.AttachParentWindow(newValue.Handle);
            }
        }

        /// <summary>
        /// Re-raises the specified non-client window message to the client area of the
        /// window passed.
        /// </summary>
        /// <param name="hWnd">The handle to the window that received the message.</param>
        /// <param name="msg">The message type.</param>
        /// <param name="lParam">Additional parameters used for context.</param>
        private void ReRaiseMouseMessage(IntPtr hWnd, int msg, IntPtr lParam)
        {
            // Non-client mouse coordinates are signed 16-bit screen values; the short casts keep
            // negative positions on monitors to the left of or above the primary one.
            int x = (short)(lParam.ToInt64() & 0xFFFF);
            int y = (short)(lParam.ToInt64() >> 16);

            POINT point = new POINT(x, y);

            // Need to transform the caption control's WM_NC messages into the
            // equivalent client messages (WM_LBUTTONDOWN - WM_NCLBUTTONDOWN).
            msg = msg + 0x0201 - 0x00A1;

            // Client messages expect client coordinates, so the screen point is converted before
            // it is packed into lParam.
            NativeMethods.ScreenToClient(hWnd, ref point);
            // SendMessage runs the client message synchronously, before the non-client message is
            // marked handled.
            NativeMethods.SendMessage(
                hWnd,
                (uint)msg,
                NativeMethods.GetPressedMouseButtons(),
                MakeParam(point));
        }

        /// <summary>
        /// This method is called on all messages sent by any attached window.
        /// It returns a value indicating whether the message has been handled.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="msg">The native message.</param>
        /// <param name="wParam">Additional message information.</param>
        /// <param name="lParam">Additional message information.</param>
        /// <param name="handled">Indicates whether the message was processed.</param>
        /// <returns>
        /// The data to return if the message was successfully processed; otherwise the
        /// default value for the document type.
        /// </returns>
        private IntPtr WindowProcedure(
            IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            // Messages listed in the enum are handled here and never reach
            // WindowProcedureOverride.
            HandledWindowMessage messageType = (HandledWindowMessage)msg;
            switch (messageType)
            {
                case HandledWindowMessage.WM_NCHITTEST:
                    return this.HandleWindowNonClientHitTestEvent(ref handled);
                case HandledWindowMessage.WM_NCRBUTTONDOWN:
                case HandledWindowMessage.WM_NCRBUTTONUP:
                case HandledWindowMessage.WM_NCRBUTTONDBLCLK:
                    return this.HandleWindowNonClientRightButtonEvent(hWnd, msg, lParam, ref handled);
                case HandledWindowMessage.WM_DESTROY:
                    return this.HandleWindowDestroyEvent(hWnd);
            }

            return this.WindowProcedureOverride(hWnd, msg, wParam, lParam, ref handled);
        }
        #endregion // Methods

        #region Enums
        /// <summary>
        /// Represents the messages that this class can handle without going through the
        /// <see cref="WindowProcedureOverride"/> method.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            /// <summary>
            /// A windows message used to check positions within a window - this has been
            /// handled by this class in order to allow hits inside a control to be
            /// redirected back to the standard window message routing system.
            /// </summary>
            WM_NCHITTEST = 0x0084,

            /// <summary>
            /// A windows message used to check positions within a window - this has been
            /// handled on the right mouse down, up, and double click at the non-client
            /// point so that it can be retransmitted to the client for standard handling.
            /// </summary>
            WM_NCRBUTTONDOWN = 0x00A4,

            /// <summary>
            /// See long description for <see cref="WM_NCRBUTTONDOWN"/>.
            /// </summary>
            WM_NCRBUTTONUP = 0x00A5,

            /// <summary>
            /// See long description for <see cref="WM_NCRBUTTONDOWN"/>.
            /// </summary>
            WM_NCRBUTTONDBLCLK = 0x00A6,

            /// <summary>
            /// A windows message used to tell the current control that it should go to
            /// the process of disposing itself and/or any other disposable items. This is
            /// done early when the window has been destroyed.
            /// </summary>
            WM_DESTROY = 0x0002,
        }
        #endregion // Enums
    }
} // LORVIVIO.Editor.UI.Controls.Primitives
