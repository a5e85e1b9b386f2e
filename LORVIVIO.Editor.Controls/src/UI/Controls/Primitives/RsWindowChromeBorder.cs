/*
 * Draws a glow border around a native window using four RsGlowWindow instances, one per side. A
 * border is bound to a window handle through CreateAndAttach or Attach. Either one registers it in
 * a static map keyed by handle, computes the initial visibility, positions and stacks the glow
 * windows, and hooks the window procedure. After that, the hook reacts to position, activation,
 * style and destroy messages by recomputing visibility, positions, z-order, active state or resize
 * ability. Changes to the glow windows are batched in a counted deferral scope and committed when
 * the outermost scope is disposed; showing can be delayed by a dispatcher timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using LORVIVIO.Editor;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Native;

namespace LORVIVIO.Editor.UI.Controls.Primitives
{
    public class RsWindowChromeBorder
    {
        /// <summary>
        /// Messages the hook dispatches on; any other message value falls to the default branch of
        /// WindowProcedure and returns zero.
        /// </summary>
        private enum HandledWindowMessage : uint
        {
            WM_DESTROY = 0x0002,
            WM_ACTIVATE = 0x0006,
            WM_WINDOWPOSCHANGED = 0x0047,
            WM_WINDOWPOSCHANGING = 0x0046,
            WM_STYLECHANGED = 0x007D
        }

        /// <summary>
        /// Counts nested scopes: each one increments _deferGlowChangesCount and each Dispose
        /// decrements it. Only the Dispose that brings the count back to zero commits. For example,
        /// with two nested scopes the count goes 1, 2, 1 (no commit), then 0 and the commit runs.
        /// </summary>
        private class DeferGlowChangesScope : IDisposable
        {
            private readonly RsWindowChromeBorder _border;

            public DeferGlowChangesScope(RsWindowChromeBorder border)
            {
                _border = border;
                _border._deferGlowChangesCount++;
            }

            public void Dispose()
            {
                _border._deferGlowChangesCount--;
                if (_border._deferGlowChangesCount == 0)
                {
                    _border.EndDeferGlowChanges();
                }
            }
        }

        #region Fields

        /// <summary>
        /// Shared by every instance and keyed by window handle, so each handle has at most one
        /// border; entries are removed when the window receives WM_DESTROY.
        /// </summary>
        private static readonly Dictionary<IntPtr, RsWindowChromeBorder> _attached = new Dictionary<IntPtr, RsWindowChromeBorder>();
        /// <summary>
        /// Four slots, filled lazily by GetOrCreateGlowWindow; a null slot means that side has not
        /// been created yet or was destroyed.
        /// </summary>
        private readonly RsGlowWindow[] _glowWindows;
        /// <summary>
        /// Held in a field so the same delegate instance is passed to AddHook and later to
        /// RemoveHook.
        /// </summary>
        private readonly WindowProcHook _windowProcedureHook;
        /// <summary>
        /// Null until first set, in which case the getter falls back to black.
        /// </summary>
        private Color? _activeColour;
        private int _deferGlowChangesCount = 0;
        private Color? _inactiveColour;
        private bool _isVisible;
        /// <summary>
        /// Non-null only while a delayed show is pending or was started; StopTimer clears it.
        /// </summary>
        private DispatcherTimer _makeGlowVisibleTimer;
        private bool _showGlow;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Leaves Handle at IntPtr.Zero and creates no glow windows until Attach is called.
        /// </summary>
        public RsWindowChromeBorder()
        {
            _showGlow = true;
            _glowWindows = new RsGlowWindow[4];
            _windowProcedureHook = WindowProcedure;
        }

        /// <summary>
        /// Visibility is computed first with no delay, so no timer is started. When
        /// UpdateGlowWindowPositions then asks again, visibility already matches and it returns
        /// early. The hook is added only after the initial state is set.
        /// </summary>
        private RsWindowChromeBorder(IntPtr handle)
        {
            _showGlow = true;
            _glowWindows = new RsGlowWindow[4];
            _windowProcedureHook = WindowProcedure;

            Handle = handle;
            UpdateGlowVisibility(false, 200);
            UpdateGlowWindowPositions(true);
            UpdateDepthOrderOfGlowWindows();
            NativeMethods.AddHook(Handle, _windowProcedureHook);
        }
        #endregion // Constructors

        #region Properties

        public Color ActiveGlowColour
        {
            get { return _activeColour ?? Colors.Black; }
            set
            {
                // Comparing the nullable field to a value means an unset field differs from
                // everything, so the first assignment always triggers UpdateGlowColors, even when
                // it equals the default.
                if (!_activeColour.Equals(value))
                {
                    _activeColour = value;
                    UpdateGlowColors();
                }
            }
        }

        /// <summary>
        /// When true, a WM_WINDOWPOSCHANGING carrying SWP_SHOWWINDOW makes the glow visible at once
        /// instead of waiting for the later recomputation.
        /// </summary>
        public bool DontDelayGlow { get; set; }

        public IntPtr Handle { get; private set; }

        public Color InactiveGlowColour
        {
            get { return _inactiveColour ?? Colors.Gray; }
            set
            {
                if (!_inactiveColour.Equals(value))
                {
                    _inactiveColour = value;
                    UpdateGlowColors();
                }
            }
        }

        /// <summary>
        /// Returns a value indicating whether this window should be rendered with
        /// the active glow colour.
        /// </summary>
        public Boolean IsActive
        {
            // Compares the handle returned by NativeMethods.GetFocus with Handle, so this is true
            // only when that exact handle has focus.
            get { return (NativeMethods.GetFocus() == Handle); }
        }

        public IntPtr Owner
        {
            get { return NativeMethods.GetOwner(Handle); }
        }

        public Boolean ShouldDeferChanges
        {
            get { return _deferGlowChangesCount > 0; }
        }

        public Boolean ShowGlow
        {
            get { return _showGlow; }
            set
            {
                if (_showGlow != value)
                {
                    _showGlow = value;
                    // Passes a 10 ms delay, which only matters if the change turns the glow on
                    // while the minimize animation setting is enabled.
                    UpdateGlowVisibility(true, 10);
                }
            }
        }

        /// <summary>
        /// Override point for derived classes; it is consulted only after ShowGlow and the
        /// window-state checks in ShouldShowGlowCore have passed.
        /// </summary>
        protected virtual Boolean ShouldShowGlow
        {
            get { return true; }
        }

        #region Private Properties

        private Boolean IsGlowVisible
        {
            get { return _isVisible; }
            // Showing creates any missing glow windows using the current resize ability. Hiding
            // touches only the windows already created, so hiding never creates windows.
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    if (value)
                    {
                        Boolean resizable = CanBeResized();
                        for (Int32 i = 0; i < _glowWindows.Length; i++)
                        {
                            GetOrCreateGlowWindow(i, resizable).IsVisible = true;
                        }
                    }
                    else
                    {
                        foreach (RsGlowWindow window in LoadedGlowWindows)
                        {
                            window.IsVisible = false;
                        }
                    }
                }
            }
        }

        private IEnumerable<RsGlowWindow> LoadedGlowWindows
        {
            // Re-evaluated on every enumeration, so it reflects slots filled or cleared since the
            // last call.
            get { return _glowWindows.Where(g => g != null); }
        }

        /// <summary>
        /// The glow is shown only if ShowGlow is on, the window is visible, it is neither maximised
        /// (IsZoomed) nor minimised (IsIconic), and ShouldShowGlow agrees.
        /// </summary>
        private Boolean ShouldShowGlowCore
        {
            get
            {
                if (!ShowGlow)
                {
                    return false;
                }

                if (!NativeMethods.IsWindowVisible(Handle))
                {
                    return false;
                }

                if (NativeMethods.IsZoomed(Handle) || NativeMethods.IsIconic(Handle))
                {
                    return false;
                }

                return ShouldShowGlow;
            }
        }
        #endregion // Private Properties
        #endregion // Properties

        #region Methods

        public static RsWindowChromeBorder CreateAndAttach(Window target)
        {
            return CreateAndAttach(NativeMethods.EnsureHandle(target));
        }

        /// <summary>
        /// Returns the existing border when the handle is already registered, so repeated calls for
        /// one handle share one instance. A new border is set up fully before it is added to the
        /// map.
        /// </summary>
        public static RsWindowChromeBorder CreateAndAttach(IntPtr handle)
        {
            RsWindowChromeBorder border;
            if (!_attached.TryGetValue(handle, out border))
            {
                border = new RsWindowChromeBorder(handle);
                _attached.Add(handle, border);
            }
            return border;
        }

        /// <summary>
        /// If the handle is already registered, by this or another border, this returns without
        /// setting Handle or hooking. Otherwise the handle is registered before setup, which then
        /// follows the same order as the private constructor.
        /// </summary>
        public void Attach(Window target)
        {
            IntPtr handle = NativeMethods.EnsureHandle(target);
            if (_attached.ContainsKey(handle))
            {
                return;
            }

            _attached[handle] = this;

            Handle = handle;
            UpdateGlowVisibility(false, 200);
            UpdateGlowWindowPositions(true);
            UpdateDepthOrderOfGlowWindows();
            NativeMethods.AddHook(Handle, _windowProcedureHook);
        }

        private Boolean CanBeResized()
        {
            WindowStyles style = NativeMethods.GetWindowStyle(Handle);
            // A window counts as resizable only when its style has the WS_SIZEBOX bit.
            return (style & WindowStyles.WS_SIZEBOX) == WindowStyles.WS_SIZEBOX;
        }

        private IDisposable DeferGlowChanges()
        {
            return new DeferGlowChangesScope(this);
        }

        /// <summary>
        /// Disposes each created glow window and clears its slot, so a later show builds fresh
        /// windows.
        /// </summary>
        private void DestroyGlowWindows()
        {
            for (int i = 0; i < _glowWindows.Length; i++)
            {
                RsGlowWindow window = _glowWindows[i];
                if (window != null)
                {
                    window.Dispose();
                    _glowWindows[i] = null;
                }
            }
        }

        /// <summary>
        /// Commits only the created glow windows that report pending changes.
        /// </summary>
        private void EndDeferGlowChanges()
        {
            // Commit changes on the Glow Windows
            foreach (RsGlowWindow window in LoadedGlowWindows)
            {
                if (window.HasChangesToCommit)
                {
                    window.CommitChanges();
                }
            }
        }

        private RsGlowWindow GetOrCreateGlowWindow(Int32 orientation, Boolean resizable)
        {
            if (_glowWindows[orientation] != null)
            {
                return _glowWindows[orientation];
            }

            // The slot index doubles as the side: it is cast to Dock, so indexes 0 to 3 map to
            // that enum's first four values.
            _glowWindows[orientation] = new RsGlowWindow(this, (Dock)orientation, resizable);

            return _glowWindows[orientation];
        }

        private IntPtr HandleWindowActivateEvent(IntPtr wParam)
        {
            // Low word is: WA_ACTIVE, WA_INACTIVE or WA_CLICKACTIVE
            // High word is: Whether the window is minimised (true if non-zero)
            UpdateGlowActiveState(wParam.ToInt32() != 0);

            return IntPtr.Zero;
        }

        private IntPtr HandleWindowDestroyEvent()
        {
            OnAttachedWindowClosed();
            return IntPtr.Zero;
        }

        private IntPtr HandleWindowPosChangedEvent(IntPtr lParam)
        {
            // Copies the WINDOWPOS structure that lParam points to; if the result is not a
            // WINDOWPOS, the message is left alone.
            Object wndpos = Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
            if (!(wndpos is WINDOWPOS))
            {
                return IntPtr.Zero;
            }

            // Whether or not we should animate (delay) the visibility change of
            // glow windows, only when the window is not being show we want to
            // hide it before the animation occurs.
            Boolean animate = !(((WINDOWPOS)wndpos).Flags.HasFlag(WindowPosFlags.SWP_SHOWWINDOW));

            UpdateGlowWindowPositions(animate);
            // Restacking follows every position change, because the move may have changed the
            // attached window's place in the z-order.
            UpdateDepthOrderOfGlowWindows();

            return IntPtr.Zero;
        }

        private IntPtr HandleWindowPosChangingEvent(IntPtr lParam)
        {
            Object wndpos = Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
            if (!(wndpos is WINDOWPOS))
            {
                return IntPtr.Zero;
            }

            // This is a visibility change and if we have the property set to not delay
            // the glow changes when this window becomes visible then we set the glow
            // visible now
            if (((WINDOWPOS)wndpos).Flags.HasFlag(WindowPosFlags.SWP_SHOWWINDOW) && DontDelayGlow)
            {
                // Setting IsGlowVisible directly skips both ShouldShowGlowCore and the delay
                // timer.
                IsGlowVisible = true;
            }

            return IntPtr.Zero;
        }

        private IntPtr HandleWindowStyleChangedEvent()
        {
            // The style is read again after WM_STYLECHANGED so that each created glow window's
            // resize behaviour matches whether WS_SIZEBOX is now set.
            Boolean resizable = CanBeResized();
            foreach (RsGlowWindow window in LoadedGlowWindows)
            {
                window.CanBeUsedToResize = resizable;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The timer is stopped first so a pending tick cannot recreate glow windows after they are
        /// destroyed. Then the hook is removed and the handle is unregistered, so a later Attach or
        /// CreateAndAttach for that handle can succeed.
        /// </summary>
        private void OnAttachedWindowClosed()
        {
            StopTimer();
            DestroyGlowWindows();
            NativeMethods.RemoveHook(Handle, _windowProcedureHook);
            _attached.Remove(Handle);
        }

        /// <summary>
        /// Acts as a one-shot: the timer is stopped and dropped before recomputing with no delay,
        /// so the pending show happens now.
        /// </summary>
        private void OnDelayedVisibilityTimerTick(Object sender, EventArgs e)
        {
            StopTimer();
            UpdateGlowWindowPositions(false);
        }

        private void StopTimer()
        {
            if (_makeGlowVisibleTimer == null)
            {
                return;
            }

            _makeGlowVisibleTimer.Stop();
            _makeGlowVisibleTimer.Tick -= OnDelayedVisibilityTimerTick;
            _makeGlowVisibleTimer = null;
        }

        /// <summary>
        /// Builds a chain: the first created glow window goes after the attached window, and each
        /// later one goes after the previous glow. SetWindowPos runs only when a window is not
        /// already directly behind the expected one.
        /// </summary>
        private void UpdateDepthOrderOfGlowWindows()
        {
            // This will ensure all the glow windows are behind the
            // attached window but in front of everything else
            IntPtr hwndInsertAfter = Handle;
            foreach (RsGlowWindow glow in LoadedGlowWindows)
            {
                if (NativeMethods.GetPreviousWindow(glow.Handle) != hwndInsertAfter)
                {
                    // Insert the glow window after the attached window
                    NativeMethods.SetWindowPos(
                        glow.Handle,
                        hwndInsertAfter,
                        WindowPosFlags.SWP_NOACTION);
                }

                hwndInsertAfter = glow.Handle;
            }
        }

        private void UpdateGlowActiveState(bool active)
        {
            using (DeferGlowChanges())
            {
                foreach (RsGlowWindow glow in LoadedGlowWindows)
                {
                    glow.IsActive = active;
                }
            }
        }

        private void UpdateGlowColors()
        {
            using (DeferGlowChanges())
            {
                foreach (RsGlowWindow glow in LoadedGlowWindows)
                {
                    // Setting this coloring the glow windows have will have
                    // no effect until after all the changes have been committed.
                    glow.ActiveGlowColor = ActiveGlowColour;
                    glow.InactiveGlowColor = InactiveGlowColour;
                }
            }
        }

        /// <summary>
        /// When the minimize animation is enabled and the glow would turn on with delayIfNecessary
        /// true, a timer is started or restarted and nothing changes yet. The interval is set only
        /// when the timer is created, so restarting an existing 200 ms timer from ShowGlow keeps
        /// 200 ms, not 10 ms. All other cases cancel any pending timer and apply the result at
        /// once.
        /// </summary>
        private void UpdateGlowVisibility(Boolean delayIfNecessary, Double delay = 200.0)
        {
            // If the calculated visibility is the same there is no need to do anything
            Boolean newVisibility = ShouldShowGlowCore;
            if (newVisibility == IsGlowVisible)
            {
                return;
            }

            // If we want to animate when the window goes visible (like the minimize animation),
            // and we wish to delay the modification of the glow windows
            if (SystemParameters.MinimizeAnimation && newVisibility && delayIfNecessary)
            {
                if (_makeGlowVisibleTimer == null)
                {
                    _makeGlowVisibleTimer = new DispatcherTimer();
                    _makeGlowVisibleTimer.Interval = TimeSpan.FromMilliseconds(delay);
                    _makeGlowVisibleTimer.Tick += OnDelayedVisibilityTimerTick;
                }
                else
                {
                    _makeGlowVisibleTimer.Stop();
                }
                _makeGlowVisibleTimer.Start();

                return;
            }

            StopTimer();
            IsGlowVisible = newVisibility;
        }

        private void UpdateGlowWindowPositions(Boolean delayIfNecessary)
        {
            // The visibility change and the position updates share one deferral scope, so they are
            // committed together when the scope closes.
            using (DeferGlowChanges())
            {
                // First lets update the visibility of the glow based on mostly window states
                UpdateGlowVisibility(delayIfNecessary);

                // Then update each of the glow windows position
                foreach (RsGlowWindow window in LoadedGlowWindows)
                {
                    window.UpdateWindowPos();
                }
            }
        }

        /// <summary>
        /// Returns zero for every message and never sets handled, so the window's normal processing
        /// still runs after these updates.
        /// </summary>
        private IntPtr WindowProcedure(
            IntPtr hWnd,
            Int32 msg,
            IntPtr wParam,
            IntPtr lParam,
            ref Boolean handled)
        {
            switch ((HandledWindowMessage)msg)
            {
                case HandledWindowMessage.WM_WINDOWPOSCHANGED:
                    return HandleWindowPosChangedEvent(lParam);

                case HandledWindowMessage.WM_ACTIVATE:
                    return HandleWindowActivateEvent(wParam);

                case HandledWindowMessage.WM_WINDOWPOSCHANGING:
                    return HandleWindowPosChangingEvent(lParam);

                case HandledWindowMessage.WM_DESTROY:
                    return HandleWindowDestroyEvent();

                case HandledWindowMessage.WM_STYLECHANGED:
                    return HandleWindowStyleChangedEvent();

                default:
                    return IntPtr.Zero;
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.Primitives.RsWindowChromeBorder {Class}
} // LORVIVIO.Editor.UI.Controls.Primitives {Namespace}
