using LORVIVIO.Editor.UI.Native;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Builds a modal strategy by composing a disabling strategy with focus-return and owner
    /// decorators selected from flag bits.
    /// </summary>
    public static class ModalStrategyFactory
    {
        /// <summary>
        /// Low two bits choose how other windows are disabled; bits 2 to 4 choose where focus
        /// returns.
        /// </summary>
        private const ModalBehaviour DisablingOptionMask = (ModalBehaviour)0x03;
        private const ModalBehaviour ReturnFocusMask = (ModalBehaviour)0x1C;

        public static IModalStrategy GetModalStrategy(ModalBehaviour modalHandling)
        {
            // This exact value bypasses composition and uses plain WPF modality with no
            // decorators.
            if (modalHandling == ModalBehaviour.ReturnToActivePrior)
                return new WpfModalStrategy();

            IModalStrategy strat = GetDisablingStrat(modalHandling);
            // The focus decorator wraps the disabling strategy, so focus is restored after the
            // dialog and any disabling work are done.
            strat = ApplyReturnFocusDecoration(strat, modalHandling);

            // Applied outermost, so the owner is set before any inner decorator reads it.
            if ((modalHandling & ModalBehaviour.UseActiveAsOwner) == ModalBehaviour.UseActiveAsOwner)
                strat = new UseActiveAsOwnerDecorator(strat);

            return strat;
        }

        private static IModalStrategy ApplyReturnFocusDecoration(IModalStrategy strategy, ModalBehaviour behaviour)
        {
            // Only one focus option may be set; a combination of bits in this mask throws.
            switch (behaviour & ReturnFocusMask)
            {
                case ModalBehaviour.ReturnToOwner: return new ReturnToModalOwner(strategy);
                case ModalBehaviour.ReturnToLastActive:
                    // With no disabling bits the simple variant is used; otherwise the working
                    // window at close is tracked.
                    return (behaviour & DisablingOptionMask) == 0
                        ? (IModalStrategy)new SimpleReturnToActiveBeforeModal(strategy)
                        : new ReturnToCurrentWorkingWindow(strategy);
                // These labels match the masked value; DisableAll here relies on its value falling
                // inside ReturnFocusMask.
                case ModalBehaviour.DisableAll:
                case ModalBehaviour.ReturnToActivePrior:
                    return (behaviour & DisablingOptionMask) == 0
                        ? (IModalStrategy)new SimpleReturnToActiveBeforeModal(strategy)
                        : new TrackingReturnToActiveBeforeModal(strategy);
                default:
                    throw new ArgumentOutOfRangeException(nameof(behaviour), "Unknown modal return-focus option");
            }
        }

        /// <summary>
        /// Any other value in the low two bits, including zero, throws.
        /// </summary>
        private static IModalStrategy GetDisablingStrat(ModalBehaviour modalBehaviour)
        {
            ModalBehaviour disablingStrat = modalBehaviour & DisablingOptionMask;
            switch (disablingStrat)
            {
                case ModalBehaviour.DisableAll:
                    return new WpfModalStrategy();
                case ModalBehaviour.DisableOwnerOnly:
                    return new DisableSelective();
                default:
                    throw new ArgumentOutOfRangeException(nameof(modalBehaviour), "Unknown disabling modal option");
            }
        }

        #region Strategy Classes

        /// <summary>
        /// Decorates another strategy so that the owner of the dialog is set as the active
        /// window after the modal has finished.
        /// </summary>
        private class ReturnToModalOwner : IModalStrategy
        {
            private readonly IModalStrategy _strategy;

            public ReturnToModalOwner(IModalStrategy strategy)
            {
                _strategy = strategy;
            }

            public bool? ShowDialog(Window modalWindow)
            {
                var helper = new WindowInteropHelper(modalWindow);
                // The owner is read before showing, so a later change of owner is not followed.
                IntPtr owner = helper.Owner;

                try
                {
                    return _strategy.ShowDialog(modalWindow);
                }
                finally
                {
                    // Return focus to owner
                    if (owner != IntPtr.Zero)
                        NativeMethods.SetActiveWindow(owner);
                }
            }
        }

        /// <summary>
        /// Decorates another strategy so that the active window is defined as the owner of the
        /// specified window if the specified window does not already have an owner.
        /// </summary>
        private class UseActiveAsOwnerDecorator : IModalStrategy
        {
            private readonly IModalStrategy _strategy;

            public UseActiveAsOwnerDecorator(IModalStrategy strategy)
            {
                _strategy = strategy;
            }

            public bool? ShowDialog(Window modalWindow)
            {
                var helper = new WindowInteropHelper(modalWindow);
                // An owner already set is kept; only an unowned window gets the active one.
                if (helper.Owner == IntPtr.Zero)
                    helper.Owner = NativeMethods.GetActiveWindow();

                return _strategy.ShowDialog(modalWindow);
            }
        }

        /// <summary>
        /// This will return focus to whichever window was active prior to the shown modal.
        /// </summary>
        private class SimpleReturnToActiveBeforeModal : IModalStrategy
        {
            private readonly IModalStrategy _strategy;

            public SimpleReturnToActiveBeforeModal(IModalStrategy strategy)
            {
                _strategy = strategy;
            }

            public bool? ShowDialog(Window modalWindow)
            {
                // Track the window that is active before the modal is shown.
                IntPtr previouslyActiveWindow = NativeMethods.GetActiveWindow();

                try
                {
                    return _strategy.ShowDialog(modalWindow);
                }
                finally
                {
                    // Zero means nothing was active before the modal, so activation is skipped.
                    if (previouslyActiveWindow != IntPtr.Zero)
                        NativeMethods.SetActiveWindow(previouslyActiveWindow);
                }
            }
        }

        /// <summary>
        /// This will return focus to whichever window was active prior to the shown modal
        /// unless that window has since been destroyed.
        /// </summary>
        private class TrackingReturnToActiveBeforeModal : IModalStrategy
        {
            private readonly IModalStrategy _strategy;

            public TrackingReturnToActiveBeforeModal(IModalStrategy strategy)
            {
                _strategy = strategy;
            }

            public bool? ShowDialog(Window modalWindow)
            {
                // Track the window that is active before the modal is shown.
                IntPtr previouslyActiveWindow = NativeMethods.GetActiveWindow();
                var helper = new WindowInteropHelper(modalWindow);

                // When the owner was the active window, the modal owner relationship keeps it
                // alive, so tracking is skipped.
                return (helper.Owner == previouslyActiveWindow)
                    ? _strategy.ShowDialog(modalWindow)
                    : ShowDialogAndTrackWindowIsAlive(modalWindow, previouslyActiveWindow);
            }

            private bool? ShowDialogAndTrackWindowIsAlive(Window window, IntPtr returnFocusWindow)
            {
                // Track closing of previously active window
                IntPtr returnFocusHWnd = returnFocusWindow;
                // Null when the window is not a WPF HwndSource; then no destruction is seen and
                // focus is restored unconditionally.
                HwndSource source = HwndSource.FromHwnd(returnFocusWindow);
                HwndSourceHook returnFocusWindowTracker = (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // Clearing the handle prevents activating a destroyed window, whose handle
                    // could be reused.
                    if (msg == (uint)NativeMethods.WindowMessage.WM_DESTROY && hwnd == returnFocusHWnd)
                        returnFocusHWnd = IntPtr.Zero;

                    return IntPtr.Zero;
                };
                source?.AddHook(returnFocusWindowTracker);

                try
                {
                    return _strategy.ShowDialog(window);
                }
                finally
                {
                    // The hook is removed before activation so it is not left attached after the
                    // dialog.
                    source?.RemoveHook(returnFocusWindowTracker);

                    if (returnFocusHWnd != IntPtr.Zero)
                        NativeMethods.SetActiveWindow(returnFocusHWnd);
                }
            }
        }

        /// <summary>
        /// This returns focus to the window that was active when the modal closed, or, if the
        /// modal itself was active, to the window it was activated from.
        /// </summary>
        private class ReturnToCurrentWorkingWindow : IModalStrategy
        {
            private readonly IModalStrategy _strategy;

            public ReturnToCurrentWorkingWindow(IModalStrategy strategy)
            {
                _strategy = strategy;
            }

            public bool? ShowDialog(Window modalWindow)
            {
                IntPtr restoreTarget = IntPtr.Zero, previouslyActive = IntPtr.Zero;

                // Tracking messages to determine active hwnds
                var helper = new WindowInteropHelper(modalWindow);
                // EnsureHandle creates the HWND before showing so the hook sees activation
                // messages from the start.
                HwndSource source = HwndSource.FromHwnd(helper.EnsureHandle());
                HwndSourceHook hook = (IntPtr modalWindowHWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    switch ((HandledWindowMessage)msg)
                    {
                        // If the modal is closing we need to inspect current Active, and define what we'd like to 
                        // have active after the close has completed
                        case HandledWindowMessage.WM_CLOSE:
                            {
                                IntPtr currentActive = NativeMethods.GetActiveWindow();
                                // If another window is active at close it keeps focus; otherwise
                                // focus goes back to the window the modal was last activated from.
                                restoreTarget = (currentActive != modalWindowHWnd) 
                                    ? currentActive 
                                    : previouslyActive;
                                break;
                            }
                        // WM_ACTIVATE has a wParam of zero when the modal is deactivated; otherwise lParam
                        // holds the window that was deactivated
                        case HandledWindowMessage.WM_ACTIVATE:
                            {
                                // Zero wParam means the modal lost activation, so the last source
                                // is cleared.
                                if (wParam.ToInt32() == 0)
                                    previouslyActive = IntPtr.Zero;
                                else
                                {
                                    IntPtr activeHwnd = lParam;
                                    previouslyActive = activeHwnd;
                                }
                                break;
                            }
                    }

                    return IntPtr.Zero;
                };
                source.AddHook(hook);

                try
                {
                    // Show the dialog - at the end we attempt to return active status to whichever active hwnd takes
                    // precedence based on the tracking hook we supply
                    return _strategy.ShowDialog(modalWindow);
                }
                finally
                {
                    source.RemoveHook(hook);
                    // Zero means the close was never seen or no source was known, so activation is
                    // skipped.
                    if(restoreTarget != IntPtr.Zero)
                        NativeMethods.SetActiveWindow(restoreTarget);
                }
            }

            private enum HandledWindowMessage : uint
            {
                WM_ACTIVATE = 0x0006,
                WM_CLOSE = 0x0010,
            }
        }

        /// <summary>
        /// Shows the window using the standard modality implemented by WPF <see cref="Window"/>.
        /// </summary>
        private class WpfModalStrategy : IModalStrategy
        {
            public bool? ShowDialog(Window modalWindow)
            {
                return modalWindow.ShowDialog();
            }
        }

        private class DisableSelective : IModalStrategy
        {
            public bool? ShowDialog(Window window)
            {
                // Get all enabled windows for the current thread
                IntPtr[] enabledWindows = GetEnabledWindows();

                // Once the window is loaded its Hwnd and owner are known, so the windows
                // that were disabled by the modal can be re-enabled
                RoutedEventHandler onLoaded = null;
                // Runs once; detaching first stops a second Loaded from re-enabling again.
                onLoaded = (sender, e) =>
                {
                    window.Loaded -= onLoaded;

                    var helper = new WindowInteropHelper(window);
                    IntPtr owner = helper.Owner;
                    // ShowDialog has by now disabled the thread's windows; all those that were
                    // enabled before, except owner and modal, are re-enabled, so only the owner
                    // stays blocked.
                    IntPtr modal = helper.EnsureHandle();

                    // Renable all windows except for the owner and the modal
                    foreach (IntPtr hwnd in enabledWindows)
                    {
                        if (hwnd != modal && hwnd != owner)
                            NativeMethods.EnableWindow(hwnd, true);
                    }
                };
                window.Loaded += onLoaded;

                // Disabling is left to WPF; windows re-enabled above are not disabled again after
                // the dialog closes.
                return window.ShowDialog();
            }

            private static IntPtr[] GetEnabledWindows()
            {
                var enabledWindows = new List<IntPtr>();
                // Snapshot taken before ShowDialog so the modal itself, created later, is normally
                // not in it.
                IntPtr[] windows = NativeMethods.CurrentThreadWindows();
                for (int i = 0; i < windows.Length; i++)
                {
                    IntPtr wHwnd = windows[i];
                    if (!NativeMethods.IsWindowEnabled(wHwnd))
                        continue;

                    enabledWindows.Add(wHwnd);
                }
                return enabledWindows.ToArray();
            }
        }
        #endregion
    }
}
