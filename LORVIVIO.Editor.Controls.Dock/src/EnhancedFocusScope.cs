using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LORVIVIO.Editor.Controls.Dock
{
    /// <summary>
    /// Gives focus back to the element that last had it inside a focus scope, so a tab that is
    /// reselected focuses what the user last worked in rather than its first control.
    /// </summary>
    public static class EnhancedFocusScope
    {
        #region Methods
        /// <summary>
        /// Focuses the element that last had focus in the focus scope of the specified element;
        /// when it has none, the first element inside the specified element that can take focus.
        /// </summary>
        /// <param name="element">
        /// The element whose focus scope is used.
        /// </param>
        /// <param name="delay">
        /// True to focus once the dispatcher has finished the current layout and input work, for
        /// elements that are not yet loaded or visible; false to focus now.
        /// </param>
        public static void SetFocusOnActiveElementInScope(FrameworkElement element, bool delay)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (delay)
            {
                element.Dispatcher.BeginInvoke(
                    DispatcherPriority.Input, new Action(() => SetFocusOnActiveElementInScope(element)));
            }
            else
            {
                SetFocusOnActiveElementInScope(element);
            }
        }

        /// <summary>
        /// Focuses the element that last had focus in the focus scope of the specified element,
        /// else the first element inside it that can take focus.
        /// </summary>
        private static void SetFocusOnActiveElementInScope(FrameworkElement element)
        {
            DependencyObject scope = FocusManager.GetFocusScope(element);
            IInputElement active = scope == null ? null : FocusManager.GetFocusedElement(scope);
            DependencyObject activeObject = active as DependencyObject;
            if (activeObject != null && (activeObject == element || element.IsAncestorOf(activeObject)))
            {
                Keyboard.Focus(active);
                return;
            }

            if (!element.Focus())
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }
        #endregion Methods
    } // LORVIVIO.Editor.Controls.Dock.EnhancedFocusScope {Class}
} // LORVIVIO.Editor.Controls.Dock {Namespace}
