using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    /// <summary>
    /// Responsible for the clipping of the non-client area for a window.
    /// </summary>
    public class RsWindowChromeClipper
    {
        /// <summary>
        /// The private collection for the <see cref="RsWindowChromeClipper" /> instances that are
        /// currently attached to a window.
        /// </summary>
        private static readonly Dictionary<IntPtr, RsWindowChromeClipper> _attached =
            new Dictionary<IntPtr, RsWindowChromeClipper>();

        /// <summary>
        /// The hook used to intercept all the incoming messages for a particular window.
        /// </summary>
        private readonly WindowProcHook _windowProcedureHook;

        /// <summary>
        /// The native handle to the contained window.
        /// </summary>
        private IntPtr _handle;

        /// <summary>
        /// Determines whether a non client strip is currently visible (I think).
        /// </summary>
        private bool _isNonClientStripVisible;

        /// <summary>
        /// The show state of the window the last time the clip region was updated.
        /// </summary>
        private WindowShowState _lastWindowShowState;

        /// <summary>
        /// Initializes a new instance of the <see cref="RsWindowChromeClipper" /> class.
        /// </summary>
        public RsWindowChromeClipper()
        {
            _windowProcedureHook = new WindowProcHook(WindowProcedure);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsWindowChromeClipper" /> class.
        /// </summary>
        /// <param name="handle"></param>
        private RsWindowChromeClipper(IntPtr handle)
        {
            _windowProcedureHook = new WindowProcHook(WindowProcedure);
            SetupHandle(handle);
        }

        /// <summary>
        /// Gets or sets the color filled in the exposed non client area.
        /// </summary>
        public Color NonClientFillColor { get; set; } = Colors.Black;

        /// <summary>
        /// Creates a new <see cref="RsWindowChromeClipper" /> instance. If the window is already
        /// attached to a clipper that one is returned instead.
        /// </summary>
        /// <param name="target">The window to attach to.</param>
        /// <returns>The newly created chrome clipper.</returns>
        public static RsWindowChromeClipper CreateAndAttach(Window target)
        {
            IntPtr handle = NativeMethods.EnsureHandle(target);
            // Only one clipper is kept per window handle; a second call for the same window
            // returns the clipper already hooked to it instead of adding a second hook.
            if (!_attached.TryGetValue(handle, out RsWindowChromeClipper existing))
            {
                existing = new RsWindowChromeClipper(handle);
                _attached.Add(handle, existing);
            }

            return existing;
        }

        /// <summary>
        /// Creates a new <see cref="RsWindowChromeClipper" /> or re-uses an existing clipper in
        /// order to attach it to the specified window.
        /// </summary>
        /// <param name="target">The window to attach to.</param>
        /// <param name="clipper">The clipper instance that could be used.</param>
        /// <returns>The clipper to use.</returns>
        public static RsWindowChromeClipper CreateAndAttach(Window target, RsWindowChromeClipper clipper)
        {
            IntPtr handle = NativeMethods.EnsureHandle(target);
            // Any clipper already attached to this handle is unhooked and removed from the map
            // first, so the Add below cannot throw on a duplicate key.
            if (_attached.TryGetValue(handle, out var existing))
            {
                existing.DetachFromWindowAndCleanUp();
            }

            // With no clipper given this falls back to the shared path, which builds a fresh
            // clipper now that the old one has been removed.
            if (clipper == null)
            {
                return CreateAndAttach(target);
            }

            // SetupHandle detaches the given clipper from any window it was attached to before, so
            // one clipper is never hooked to two windows at once.
            clipper.SetupHandle(handle);
            _attached.Add(handle, clipper);
            return clipper;
        }

        /// <summary>
        /// Attaches this clipper to the specified target.
        /// </summary>
        /// <param name="target">The window to attach to.</param>
        public void Attach(Window target)
        {
            IntPtr handle = NativeMethods.EnsureHandle(target);
            // If another clipper already owns this handle the call does nothing, and this instance
            // stays unattached.
            if (_attached.ContainsKey(handle))
            {
                return;
            }

            // The map entry is added before SetupHandle runs; SetupHandle may detach this clipper
            // from its previous handle, and that only removes the old handle's entry.
            _attached[handle] = this;
            SetupHandle(handle);
        }

        /// <summary>
        /// Gets called whenever the <see cref="RsWindowChromeClipper"/> needs to create a clipping rect but the window is not maximized.
        /// </summary>
        /// <param name="width">The width of the clipping rect.</param>
        /// <param name="height">The height of the clipping rect.</param>
        /// <returns>The native handle (<see cref="IntPtr"/>) for the clipping region or IntPtr.Zero if the default clipping region should be used.</returns>
        protected virtual IntPtr CreateNormalRegionOverride(int width, int height)
        {
            // Returning IntPtr.Zero tells CreateRegionWhenNormal to build the default rectangular
            // region. A non-zero handle is passed to SetWindowRgn, and the system owns a region
            // once it has been handed over.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Creates a polygon region based on the two dimensional vectors contained in the
        /// specified array.
        /// </summary>
        /// <param name="points">The points that make up the polygon.</param>
        /// <returns>A pointer to the region build out of the points specified.</returns>
        protected IntPtr CreatePolygonRegion(Point[] points)
        {
            // Each WPF point is turned into a native POINT before the polygon region is built, so
            // the points are in window pixels with the origin at the top left of the window.
            return NativeMethods.CreatePolygonRgn(points.Select(p => new POINT(p)).ToArray());
        }

        /// <summary>
        /// Returns the result of a call to DefWindowProc.
        /// </summary>
        /// <param name="hWnd">The handle to the window to process.</param>
        /// <param name="wParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <param name="handled">Output value indicating the handled status of the message.</param>
        private static IntPtr HandleWindowNonClientActivateEvent(IntPtr hWnd, IntPtr wParam, ref bool handled)
        {
            handled = true;
            // Passing -1 as lParam makes DefWindowProc update the active state without repainting
            // the standard frame, so the system caption never flashes over the custom chrome.
            return NativeMethods.DefWindowProc(hWnd, (uint)HandledWindowMessage.WM_NCACTIVATE, wParam, new IntPtr(-1));
        }

        /// <summary>
        /// Handles the <see cref="HandledWindowMessage.WM_NCUAHDRAWFRAME" /> and
        /// <see cref="HandledWindowMessage.WM_NCUAHDRAWCAPTION" /> window messages by simply
        /// handling them and not returning anything.
        /// </summary>
        /// <param name="handled">Output value indicating the handled status of the message.</param>
        /// <returns>Always returns zero converted into an <see cref="IntPtr" />.</returns>
        private static IntPtr HandleWindowNonClientDrawEvent(ref bool handled)
        {
            // Marking these messages handled and returning zero keeps the default themed caption
            // and frame from being drawn.
            handled = true;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the incoming <see cref="HandledWindowMessage.WM_WINDOWPOSCHANGING" /> window
        /// messages and checks to see if the where the window moves to is on a display monitor,
        /// relocating it onto the monitor containing the mouse if it isn't.
        /// </summary>
        /// <param name="lParam">
        /// Additional message-specific information. In this case, a reference to a
        /// <see cref="WINDOWPOS"/> instance.
        /// </param>
        /// <returns>Always zero converted into an pointer.</returns>
        private static IntPtr HandleWindowPosChangingEvent(IntPtr lParam)
        {
            // A WINDOWPOS is a struct, so this type check only fails if the marshalled value is
            // null; in that case the move goes ahead unchanged.
            object p = Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
            if (!(p is WINDOWPOS windowPosition))
            {
                return IntPtr.Zero;
            }

            // Only changes that both move and resize the window are checked; a pure move or a pure
            // resize is left alone.
            if ((windowPosition.Flags & WindowPosFlags.SWP_NOSIZE) != 0)
            {
                return IntPtr.Zero;
            }

            if ((windowPosition.Flags & WindowPosFlags.SWP_NOMOVE) != 0)
            {
                return IntPtr.Zero;
            }

            // A zero or negative size, as seen during minimize, has no area to test against the
            // monitors and is left alone.
            if (windowPosition.Width <= 0 || windowPosition.Height <= 0)
            {
                return IntPtr.Zero;
            }

            var repositioning = new ScreenRepositioning(windowPosition);
            if (repositioning.PositionResolved)
            {
                windowPosition.Left = repositioning.ResolvedPosition.Left;
                windowPosition.Top = repositioning.ResolvedPosition.Top;
                windowPosition.Width = repositioning.ResolvedPosition.Width;
                windowPosition.Height = repositioning.ResolvedPosition.Height;
                // The corrected values are written back into the caller's WINDOWPOS, so the system
                // applies the new position instead of the requested one.
                Marshal.StructureToPtr(windowPosition, lParam, true);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Creates a new clipping region for a window with the specified show state and bounds.
        /// </summary>
        /// <param name="showCmd">The current show state for the window.</param>
        /// <param name="bounds">The bounds of the window to make the clipping region for.</param>
        /// <returns>
        /// A new clipping region for the specified window.
        /// </returns>
        private IntPtr CreateRegion(WindowShowState showCmd, RECT bounds)
        {
            // Only SW_MAXIMIZE gets the client-area region; minimized and normal states both use
            // the bounds-sized region.
            return showCmd == WindowShowState.SW_MAXIMIZE ?
                CreateRegionWhenMaximized() :
                CreateRegionWhenNormal(bounds);
        }

        /// <summary>
        /// Creates a new clipping region for a window with the specified show state and bounds if
        /// the object thinks it should be updated.
        /// </summary>
        /// <param name="showCmd">The current show state for the window.</param>
        /// <param name="type">The type of change that the window is being updated from.</param>
        /// <param name="bounds">The bounds of the window to make the clipping region for.</param>
        /// <returns>
        /// A new clipping region for the specified window; or <see cref="IntPtr.Zero" /> if this
        /// object shouldn't be updated at this point in time.
        /// </returns>
        private IntPtr CreateRegionIfNeeded(WindowShowState showCmd, RegionChangeType type, RECT bounds)
        {
            // IntPtr.Zero means "leave the current region in place", which is why UpdateClipRegion
            // skips SetWindowRgn when it gets it.
            return ShouldUpdate(type, showCmd) ? CreateRegion(showCmd, bounds) : IntPtr.Zero;
        }

        /// <summary>
        /// Creates a clipping region for this clipper when the window is maximized.
        /// </summary>
        /// <returns>A new clipping region for this window.</returns>
        private IntPtr CreateRegionWhenMaximized()
        {
            // The region is in window coordinates, so the client rectangle is moved by the client
            // origin's offset from the window's top-left corner. For example, a window at (-8,-8)
            // with its client origin at (0,0) gives an offset of (8,8), which trims the 8 pixel
            // frame that overhangs the screen.
            RECT windowRect = NativeMethods.GetWindowRect(_handle);
            RECT rcBounds = NativeMethods.GetClientRect(_handle);

            var offsetPoint = NativeMethods.ClientToScreen(_handle, new POINT(0, 0));
            rcBounds.Offset(offsetPoint.X - windowRect.Left, offsetPoint.Y - windowRect.Top);

            // When the calc-size handler pulled the client bottom up by one pixel, the region is
            // grown by one pixel again so that the painted strip stays visible.
            if (_isNonClientStripVisible)
            {
                rcBounds.Bottom++;
            }

            return NativeMethods.CreateRectRgnIndirect(ref rcBounds);
        }

        /// <summary>
        /// Creates a clipping region for this clipper when the window is in a normal state.
        /// </summary>
        /// <param name="bounds">The bounds for this window.</param>
        /// <returns>A new clipping region for this window.</returns>
        private IntPtr CreateRegionWhenNormal(RECT bounds)
        {
            // The region is built relative to the window's own top-left corner, so only the width
            // and height of the bounds are used.
            Int32Rect windowRect = bounds.ToInt32Rect();
            IntPtr overriddenRectHandle = CreateNormalRegionOverride(windowRect.Width, windowRect.Height);
            if (overriddenRectHandle != IntPtr.Zero)
            {
                return overriddenRectHandle;
            }

            // CreateRoundRectRgn leaves out the right and bottom edges and uses zero corner sizes
            // here, so one pixel is added to each dimension to cover the whole window. For
            // example, an 800x600 window gives (0,0,801,601).
            int ellipseHeight = windowRect.Height + 1;
            int ellipseWidth = windowRect.Width + 1;
            return NativeMethods.CreateRoundRectRgn(0, 0, ellipseWidth, ellipseHeight, 0, 0);
        }

        /// <summary>
        /// Neither clips the non client area nor resizes itself when the internal window handle is
        /// destroyed.
        /// </summary>
        private void DetachFromWindowAndCleanUp()
        {
            // Order matters: the hook and map entry are removed using _handle, so the handle must
            // be cleared last.
            NativeMethods.RemoveHook(_handle, _windowProcedureHook);
            _attached.Remove(_handle);
            _handle = IntPtr.Zero;
        }

        /// <summary>
        /// The hook is removed on WM_DESTROY so no message is handled after the handle has gone,
        /// and the handle can be reused for another window.
        /// </summary>
        private IntPtr HandleWindowDestroyEvent()
        {
            OnAttachedWindowClosed();
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the <see cref="HandledWindowMessage.WM_NCCALCSIZE" /> window message for the
        /// specified window by figuring out if a new non-client draw region (bit block strip)
        /// should be used for the window.
        /// </summary>
        /// <param name="hWnd">A handle to the window procedure that received the message.</param>
        /// <param name="wParam">The window message flags.</param>
        /// <param name="lParam">Additional data that pertains to the message.</param>
        /// <param name="handled">Out parameter for the handled status.</param>
        /// <returns>
        /// Either <see cref="IntPtr.Zero" /> or <c>768</c> as an <see cref="IntPtr" /> when the
        /// <paramref name="wParam" /> is not zero (768 = WVR_REDRAW).
        /// </returns>
        private IntPtr HandleWindowNonClientCalcSizeEvent(
            IntPtr hWnd,
            IntPtr wParam,
            IntPtr lParam,
            ref bool handled)
        {
            handled = true;
            // 768 is WVR_REDRAW. It is returned only when wParam is non-zero, because that is when
            // lParam points to NCCALCSIZE_PARAMS and a valid-rects result is expected.
            var returnValue = wParam.ToInt32() != 0 ? new IntPtr(768) : IntPtr.Zero;
            // The flag is reset on every calc-size, so the strip is painted only for maximized
            // captioned windows on a monitor with no reserved work area.
            _isNonClientStripVisible = false;
            var placement = NativeMethods.GetWindowPlacement(hWnd);
            if (placement.ShowCmd != WindowShowState.SW_MAXIMIZE)
            {
                return returnValue;
            }

            // Windows without the full WS_CAPTION style keep the plain client-area calculation.
            int styles = (int)NativeMethods.GetWindowStyle(hWnd);
            if ((styles & (int)WindowStyles.WS_CAPTION) != (int)WindowStyles.WS_CAPTION)
            {
                return returnValue;
            }

            // The first RECT of NCCALCSIZE_PARAMS is read before and after DefWindowProc runs: the
            // old top edge is kept, and the default result gives the other edges.
            var oldScreenClientRectAreas = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));

            NativeMethods.DefWindowProc(hWnd, (uint)HandledWindowMessage.WM_NCCALCSIZE, wParam, lParam);

            RECT newScreenClientRectAreas = (RECT)Marshal.PtrToStructure(lParam, typeof(RECT));
            MONITORINFO monitorInfo =
                NativeMethods.GetMonitorInfo(NativeMethods.GetMonitorFromWindow(hWnd));

            // When the work area equals the whole monitor, there is no taskbar or other reserved
            // space on that monitor.
            if (monitorInfo.Monitor.Height == monitorInfo.Work.Height &&
                monitorInfo.Monitor.Width == monitorInfo.Work.Width)
            {
                // NOTE: We seem to end up in this condition when Windows 7 moves the window by
                // the requested amount (you dragged the window out to the top) but then resizes
                // the window to be taller than the available space and you can't drag it back
                // down again. Something to note anyway.

                // Reduce the size to compensate that the window is actually going off the
                // screen.
                this._isNonClientStripVisible = true;
                // Shrinking the client area by one pixel leaves a one pixel non-client strip at
                // the bottom. The system can use that strip to tell that the window is not
                // covering the full screen; the WM_NCPAINT handler fills it with
                // NonClientFillColor.
                newScreenClientRectAreas.Bottom--;
            }

            int borderHeight = (int)NativeMethods.GetWindowInfo(hWnd).BorderHeight;
            // The top is the old top plus one border height, so the caption area that
            // DefWindowProc reserved becomes client area and the custom chrome can draw there.
            newScreenClientRectAreas.Top = oldScreenClientRectAreas.Top + borderHeight;
            Marshal.StructureToPtr(newScreenClientRectAreas, lParam, true);
            return returnValue;
        }

        /// <summary>
        /// Handles the <see cref="HandledWindowMessage.WM_NCPAINT" /> windows message by
        /// performing the painting of a color over the invalidated area of the non-client region.
        /// </summary>
        /// <param name="hWnd">The handle to the window procedure that received the message.</param>
        /// <param name="wParam">The window message flags.</param>
        /// <param name="handled">Out parameter for the handled status.</param>
        /// <returns>Always zero converted into an <see cref="IntPtr" />.</returns>
        private IntPtr HandleWindowNonClientPaintEvent(IntPtr hWnd, IntPtr wParam, ref bool handled)
        {
            handled = true;
            if (!_isNonClientStripVisible)
            {
                return IntPtr.Zero;
            }

            // A wParam of 1 means the whole frame needs painting, so no region is passed; any
            // other value is the update region to intersect with.
            IntPtr hRgn = wParam == new IntPtr(1) ? new IntPtr(0) : wParam;

            DeviceCreationFlags flags = DeviceCreationFlags.DCX_WINDOW;
            flags |= DeviceCreationFlags.DCX_CACHE;
            flags |= DeviceCreationFlags.DCX_CLIPCHILDREN;
            flags |= DeviceCreationFlags.DCX_CLIPSIBLINGS;
            flags |= DeviceCreationFlags.DCX_INTERSECTRGN;

            // DCX_WINDOW gives a device context over the whole window, including the non-client
            // strip, while the clip flags keep the fill off child and sibling windows.
            IntPtr hDc = NativeMethods.GetDCEx(hWnd, hRgn, flags);
            if (hDc != IntPtr.Zero)
            {
                try
                {
                    IntPtr hFillBrush = NativeMethods.CreateSolidBrush(NonClientFillColor);
                    try
                    {
                        RECT windowRect = NativeMethods.GetWindowRect(hWnd);
                        // GetWindowRect returns screen coordinates and is used as-is on the window
                        // DC; the fill is clipped to the window and to hRgn, so only the exposed
                        // strip changes.
                        NativeMethods.FillRect(hDc, ref windowRect, hFillBrush);
                    }
                    finally
                    {
                        // The brush is deleted and the DC released in finally blocks so a failing
                        // fill does not leak GDI handles on every paint.
                        NativeMethods.DeleteObject(hFillBrush);
                    }
                }
                finally
                {
                    NativeMethods.ReleaseDC(hWnd, hDc);
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles the incoming <see cref="HandledWindowMessage.WM_WINDOWPOSCHANGED" /> window
        /// messages and checks to see if the new data is worthy of updating the internal clipping
        /// region. If so it then updates the clipping region.
        /// </summary>
        /// <param name="lParam">
        /// Additional message-specific information. In this case, a reference to a
        /// <see cref="WINDOWPOS"/> instance.
        /// </param>
        /// <returns>Always zero converted into an pointer.</returns>
        private IntPtr HandleWindowPosChangedEvent(IntPtr lParam)
        {
            object p = Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
            if (!(p is WINDOWPOS windowPosition))
            {
                return IntPtr.Zero;
            }

            var type = RegionChangeType.None;
            // A size change takes priority over a move when both flags are clear, because
            // ShouldUpdate always rebuilds for FromSize but not for FromPosition.
            if ((windowPosition.Flags & WindowPosFlags.SWP_NOSIZE) != WindowPosFlags.SWP_NOSIZE)
            {
                type = RegionChangeType.FromSize;
            }
            else if ((windowPosition.Flags & WindowPosFlags.SWP_NOMOVE) != WindowPosFlags.SWP_NOMOVE)
            {
                type = RegionChangeType.FromPosition;
            }

            if (type != RegionChangeType.None)
            {
                // The bounds come from the new WINDOWPOS values, not from GetWindowRect.
                var bounds = new RECT(windowPosition);
                UpdateClipRegion(type, bounds);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Neither clips the non client area nor resizes itself.
        /// </summary>
        private void OnAttachedWindowClosed()
        {
            DetachFromWindowAndCleanUp();
        }

        /// <summary>
        /// Setups the this object to use the specified window handle.
        /// </summary>
        /// <param name="handle">The handle to the window to use.</param>
        private void SetupHandle(IntPtr handle)
        {
            // Re-pointing a clipper first unhooks it and drops its old map entry, so a clipper is
            // never hooked to more than one window.
            if (_handle != IntPtr.Zero)
            {
                DetachFromWindowAndCleanUp();
            }

            _handle = handle;

            if (_handle != IntPtr.Zero)
            {
                RECT windowRect = NativeMethods.GetWindowRect(_handle);
                // The region is applied straight away, before the hook is added, so the window is
                // clipped even before its next position message.
                UpdateClipRegion(RegionChangeType.FromPropertyChange, windowRect);

                NativeMethods.AddHook(_handle, _windowProcedureHook);
            }
        }

        /// <summary>
        /// Determines whether the region should be updated based on the specified change type and
        /// the new window show state.
        /// </summary>
        /// <param name="type">The type of change that the window is being updated from.</param>
        /// <param name="showCmd">The current show state for the window.</param>
        /// <returns>True if this object think it should be updated; false otherwise.</returns>
        private bool ShouldUpdate(RegionChangeType type, WindowShowState showCmd)
        {
            // Maximized windows are always rebuilt, because the client rectangle and the strip
            // flag can change without any change in show state.
            if (showCmd == WindowShowState.SW_MAXIMIZE)
            {
                return true;
            }

            // A change in show state, such as a restore from maximized, always needs a new region,
            // even for a pure move.
            if (showCmd != _lastWindowShowState)
            {
                return true;
            }

            switch (type)
            {
                case RegionChangeType.FromSize:
                case RegionChangeType.FromPropertyChange:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the clipping region to the region based on the window width, height and show
        /// state.
        /// </summary>
        /// <param name="changeType">The change origin.</param>
        /// <param name="bounds">The bounds of the window to generate the clipping region for.</param>
        private void UpdateClipRegion(RegionChangeType changeType, RECT bounds)
        {
            try
            {
                WindowShowState showCmd = NativeMethods.GetWindowPlacement(_handle).ShowCmd;
                IntPtr hRgn = this.CreateRegionIfNeeded(showCmd, changeType, bounds);
                if (hRgn != IntPtr.Zero)
                {
                    bool visible = NativeMethods.IsWindowVisible(_handle);
                    NativeMethods.SetWindowRgn(_handle, hRgn, visible);
                }

                // The show state is recorded even when no region was created, so the next call
                // compares against the state that was actually seen.
                _lastWindowShowState = showCmd;
            }
            catch (Win32Exception)
            {
            }
        }

        /// <summary>
        /// Handle the window procedure for the window.
        /// </summary>
        /// <param name="hWnd">
        /// The handle to the window procedure that received the message.
        /// </param>
        /// <param name="msg">The message.</param>
        /// <param name="wParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <param name="lParam">
        /// Additional message-specific information. The contents of this parameter depend on the
        /// value of the Msg parameter.
        /// </param>
        /// <param name="handled">Output value indicating the handled status of the message.</param>
        /// <returns>A value denoting the result of the operation. Depends on the message.</returns>
        private IntPtr WindowProcedure(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the calc-size, paint, activate and NCUAH handlers set handled; the position and
            // destroy handlers let the default processing run as well.
            switch ((HandledWindowMessage)msg)
            {
                case HandledWindowMessage.WM_WINDOWPOSCHANGED:
                    return this.HandleWindowPosChangedEvent(lParam);

                case HandledWindowMessage.WM_WINDOWPOSCHANGING:
                    return HandleWindowPosChangingEvent(lParam);

                case HandledWindowMessage.WM_DESTROY:
                    return this.HandleWindowDestroyEvent();

                case HandledWindowMessage.WM_NCCALCSIZE:
                    return this.HandleWindowNonClientCalcSizeEvent(hWnd, wParam, lParam, ref handled);

                case HandledWindowMessage.WM_NCPAINT:
                    return this.HandleWindowNonClientPaintEvent(hWnd, wParam, ref handled);

                case HandledWindowMessage.WM_NCACTIVATE:
                    return HandleWindowNonClientActivateEvent(hWnd, wParam, ref handled);

                case HandledWindowMessage.WM_NCUAHDRAWCAPTION:
                case HandledWindowMessage.WM_NCUAHDRAWFRAME:
                    return HandleWindowNonClientDrawEvent(ref handled);

                default:
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// An enumeration containing the window messages that this class is aiming to intercept.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            /// <summary>
            /// Sent when a window is being destroyed. More information can be found at:
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632620(v=vs.85).aspx
            /// </summary>
            WM_DESTROY = 0x0002,

            /// <summary>
            /// Sent when a window's size and position need to be calculated. More information can
            /// be found at:
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632634(v=vs.85).aspx
            /// </summary>
            WM_NCCALCSIZE = 0x0083,

            /// <summary>
            /// Paints a portion of the window's frame. More information can be found at:
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632643(v=vs.85).aspx
            /// </summary>
            WM_NCPAINT = 0x0085,

            /// <summary>
            /// NCACTIVATE message is sent to a window when its non-client area needs to be changed
            /// to indicate an active or inactive state. More information can be found at:
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632633(v=vs.85).aspx
            /// </summary>
            WM_NCACTIVATE = 0x0086,

            /// <summary>
            /// The WM_NCUAHDRAWCAPTION message is an undocumented private message that instructs a
            /// window with a custom drawn non-client area to repaint its caption.
            /// </summary>
            WM_NCUAHDRAWCAPTION = 0xAE,

            /// <summary>
            /// The WM_NCUAHDRAWFRAME message is an undocumented private message that instructs a
            /// window with a custom drawn non-client area to repaint its whole non-client area.
            /// </summary>
            WM_NCUAHDRAWFRAME = 0xAF,

            /// <summary>
            /// Sent to a window whose size, position, or place in the Z order has changed as a
            /// result of a call to the SetWindowPos function or another window-management
            /// function. More information can be found at:
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632652(v=vs.85).aspx
            /// </summary>
            WM_WINDOWPOSCHANGED = 0x0047,

            /// <summary>
            /// Sent to a window whose size, position, or place in the Z order is about to change as
            /// a result of a call to the SetWindowPos function or another window-management
            /// function.  More information can be found at:
            /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms632653(v=vs.85).aspx
            /// </summary>
            WM_WINDOWPOSCHANGING = 0x0046,
        }

        /// <summary>
        /// An enumeration that contains the various *events* that could cause the clipping region
        /// for the attached window to need updated.
        /// </summary>
        private enum RegionChangeType
        {
            /// <summary>
            /// The default type that is used when nothing else is more appropriate.
            /// </summary>
            None,

            /// <summary>
            /// A <see cref="HandledWindowMessage.WM_WINDOWPOSCHANGED" /> window message triggered
            /// the change with a window size change.
            /// </summary>
            FromSize,

            /// <summary>
            /// A <see cref="HandledWindowMessage.WM_WINDOWPOSCHANGED" /> window message triggered
            /// the change with a window position change.
            /// </summary>
            FromPosition,

            /// <summary>
            /// A change in a property on the window class caused the change.
            /// </summary>
            FromPropertyChange
        }

        /// <summary>
        /// A private class whose only job is to correct the position of windows so that the user
        /// can't drag a window out of the screen.
        /// </summary>
        private class ScreenRepositioning
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ScreenRepositioning" /> class.
            ///
            /// If the window is out of bounds then return position which relocates the window onto
            /// the display monitor containing the mouse.
            /// </summary>
            /// <param name="windowPosition">The desired window data.</param>
            public ScreenRepositioning(WINDOWPOS windowPosition)
            {
                RECT windowRect = new RECT(windowPosition);
                // The resolved position starts as the requested one, so it is only changed when
                // ResolveIfNeeded finds the window is off every monitor.
                ResolvedPosition = windowRect;
                ResolveIfNeeded(windowRect);
            }

            /// <summary>
            /// Gets a value indicating whether the window position has been changed.
            /// </summary>
            public bool PositionResolved { get; private set; }

            /// <summary>
            /// Gets the resolved position.
            /// </summary>
            public RECT ResolvedPosition { get; private set; }

            /// <summary>
            /// Gets the work area of the monitor under the specified mouse position.
            /// </summary>
            /// <param name="point">The mouse position.</param>
            /// <returns>Defines the work area of the monitor.</returns>
            private static RECT FindMonitorFromPoint(POINT point)
            {
                IntPtr hMonitor = NativeMethods.GetMonitorFromPoint(point);
                if (hMonitor != IntPtr.Zero)
                {
                    return NativeMethods.GetMonitorInfo(hMonitor).Work;
                }

                // When no monitor is found an empty rectangle is returned, which clamps the size
                // to zero in ResolveIfNeeded.
                return new RECT();
            }

            /// <summary>
            /// Determines whether the specified rectangle represents an area that is within the
            /// bounds of all the display monitors.
            /// </summary>
            /// <param name="windowRect">The window rectangle to check.</param>
            /// <returns>
            /// True if the window rectangle is somewhere on any display monitor; otherwise, false.
            /// </returns>
            private static bool IntersectsWithMonitors(RECT windowRect)
            {
                // A window counts as on screen if it overlaps any monitor by at least one column
                // of width, even if it covers no rows.
                return NativeMethods.GetDisplayMonitorAreas().Any(
                        a => NativeMethods.IntersectRect(a, windowRect).Width > 0);
            }

            /// <summary>
            /// Resolve the window position to relocate the window onto the display monitor
            /// containing the mouse.
            /// </summary>
            private void ResolveIfNeeded(RECT windowRect)
            {
                // The cursor position is read before the check, and only the monitor under the
                // cursor is used to move the window back.
                var cursorPosition = NativeMethods.GetCursorPos();

                if (IntersectsWithMonitors(windowRect))
                {
                    return;
                }

                PositionResolved = true;
                RECT rect = ResolvedPosition;
                RECT workArea = FindMonitorFromPoint(cursorPosition);
                // The window is first shrunk to fit the work area and then moved, so the later
                // edge checks work with the clamped size.
                if (rect.Width > workArea.Width)
                {
                    rect.Width = workArea.Width;
                }

                if (rect.Height > workArea.Height)
                {
                    rect.Height = workArea.Height;
                }

                // A window past the right edge is brought back until its right edge lines up with
                // the work area's right edge. For example, with Right 1920 and width 800, Left
                // becomes 1120.
                if (rect.Left > workArea.Right)
                {
                    rect.Left = workArea.Right - rect.Width;
                }

                // The offset moves both edges together, keeping the width. For example, Left -900
                // on a work area starting at 0 moves right by 900.
                if (workArea.Left > rect.Left)
                {
                    int offset = workArea.Left - rect.Left;
                    rect.Offset(offset, 0);
                }

                // Setting Top assumes RECT keeps the height; a window starting at or below the
                // bottom is placed flush with the work area's bottom.
                if (rect.Top >= workArea.Bottom)
                {
                    rect.Top = workArea.Bottom - rect.Height;
                }

                // A window entirely above the work area is moved so its top lines up with the work
                // area's top.
                if (workArea.Top > rect.Bottom)
                {
                    rect.Top = workArea.Top;
                }

                ResolvedPosition = rect;
            }
        }
    }
}
