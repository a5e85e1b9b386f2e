/*
 * Routed event data that records which element a handler is running on and exposes it as Target,
 * falling back to the original source before any handler has run.
 */
namespace LORVIVIO.Editor.UI
{
    using System;
    using System.Windows;

    /// <summary>
    /// Represents a class that contains state information and event data associated with a routed event.
    /// </summary>
    public class UIRoutedEventArgs : RoutedEventArgs
    {
        private bool _invoked;
        private UIElement _target;

        public UIRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public UIElement Target
        {
            get { return GetTarget(); }
        }

        protected sealed override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            _invoked = true;
            _target = genericTarget as UIElement;
            // The handler receives OriginalSource as its sender rather than the element it is
            // attached to, so that element is only reachable through Target.
            base.InvokeEventHandler(genericHandler, OriginalSource);
        }

        private UIElement GetTarget()
        {
            if (!_invoked)
            {
                return OriginalSource as UIElement;
            }

            return _target;
        }
    }
}
