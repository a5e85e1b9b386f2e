/*
 * Provides a Flyout attached property for FrameworkElements and shows context flyouts one at a
 * time at the mouse position. ShowContextFlyout keeps the open flyout in _contextFlyout. A request
 * made while that flyout has a popup is parked in _queuedContextFlyout and the open one is hidden.
 * OnContextFlyoutClosed then clears the field and replays the parked request.
 */
using System;
using System.Windows;
using LORVIVIO.Editor.UI;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Data;

namespace LORVIVIO.Editor.UI.Shell
{
    public class UIContext
    {
        #region Fields
        /// <summary>
        /// Defines the <see cref="DependencyProperty" /> for the Flyout
        /// attached property.
        /// </summary>
        public static readonly DependencyProperty FlyoutProperty;

        private static readonly DependencyProperty<UIContext, RsFlyoutBase> _flyout;

        private static RsFlyoutBase _contextFlyout;

        private static QueuedContextFlyout _queuedContextFlyout;
        #endregion

        #region Constructors
        static UIContext()
        {
            DependencyPropertyInitialiseExtensions.Initialise<UIContext, RsFlyoutBase>(
                ref _flyout, "Flyout", PropertyOptions.Attached);
            // Initialise fills _flyout by reference, so the public field can only be read after
            // that call.
            FlyoutProperty = _flyout.Property;
        }

        private UIContext()
        {
        }
        #endregion

        #region Methods
        public static RsFlyoutBase GetFlyout(FrameworkElement target)
        {
            return _flyout.GetValue(target);
        }

        public static void SetFlyout(FrameworkElement target, RsFlyoutBase flyout)
        {
            _flyout.SetValue(target, flyout);
        }

        public static void ShowContextFlyout(
            FrameworkElement target, RsFlyoutBase flyout)
        {
            if (_contextFlyout != null && _contextFlyout.HasPopup == true)
            {
                // Only one request is parked: a later call made while the popup is still open
                // replaces it, so only the newest is shown.
                _queuedContextFlyout = new QueuedContextFlyout();
                _queuedContextFlyout.Flyout = flyout;
                _queuedContextFlyout.Target = target;
                _contextFlyout.Hide();
            }
            else
            {
                _contextFlyout = flyout;
                // The Closed subscription is what clears _contextFlyout later; the handler removes
                // it again so a reused flyout is not handled twice.
                _contextFlyout.Closed += OnContextFlyoutClosed;
                flyout.ShowAt(target, new FlyoutShowOptions() { Placement = FlyoutPlacementMode.Mouse });
            }
        }
        #endregion

        #region Event Handling
        private static void OnContextFlyoutClosed(object sender, EventArgs e)
        {
            RsFlyoutBase flyout = sender as RsFlyoutBase;
            flyout.Closed -= OnContextFlyoutClosed;
            _contextFlyout = null;

            if (_queuedContextFlyout != null)
            {
                FrameworkElement tempTarget = _queuedContextFlyout.Target;
                RsFlyoutBase tempFlyout = _queuedContextFlyout.Flyout;
                // The queue is emptied before the call, so ShowContextFlyout finds no open flyout
                // and shows the parked one directly.
                _queuedContextFlyout = null;

                ShowContextFlyout(tempTarget, tempFlyout);
            }
        }
        #endregion

        #region Inner Classes
        private class QueuedContextFlyout
        {
            #region Properties
            public RsFlyoutBase Flyout { get; set; }

            public FrameworkElement Target { get; set; }
            #endregion
        }
        #endregion
    }
}
