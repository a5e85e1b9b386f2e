/*
 * Puts WPF input into menu mode while keyboard focus is in elements of registered types, and
 * leaves it when focus moves to a different command container. Class handlers for the preview got
 * and lost keyboard focus events are added once per type. The first got-focus stores the focused
 * element's PresentationSource in _menuSite and pushes menu mode there. A lost-focus that crosses
 * containers pops menu mode and clears _menuSite. Because _menuSite is shared by all registered
 * types, at most one push is outstanding at a time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor;

namespace LORVIVIO.Editor.UI.Shell
{
    internal static class MenuMode
    {
        #region fields
        /// <summary>
        /// Types that already have handlers; registering the same type twice would add a second
        /// pair of class handlers for it.
        /// </summary>
        private static readonly List<Type> RegisteredTypes = new List<Type>();

        private static PresentationSource _menuSite;
        #endregion

        #region Public Methods
        public static void SetupMenuModeForType<T>()
            where T : UIElement
        {
            if (!RegisteredTypes.Contains(typeof(T)))
            {
                RegisteredTypes.Add(typeof(T));
                SetupHandlers<T>();
            }
        }
        #endregion

        #region
        private static bool IsFocusMovingInsideCommandContainer(
            IInputElement oldFocus, IInputElement newFocus)
        {
            DependencyObject oldCommandContainer =
                TreeNavigation.GetCommandContainerAncestor(oldFocus);
            DependencyObject newCommandContainer =
                TreeNavigation.GetCommandContainerAncestor(newFocus);
            // Two foci that both lack a command container ancestor give null and null, so they
            // count as the same container and no pop happens.
            return oldCommandContainer == newCommandContainer;
        }

        private static void OnPreviewGotKeyboardFocus(object s, KeyboardFocusChangedEventArgs e)
        {
            if (ShouldHandleGotKeyboardFocus())
            {
                PushMenuMode(s as Visual);
            }
        }

        private static void OnPreviewLostKeyboardFocus(object s, KeyboardFocusChangedEventArgs e)
        {
            if (ShouldHandleLostKeyboardFocus(e))
            {
                // PopMenuMode reads _menuSite, so the synchronous Invoke has to finish before the
                // field is cleared.
                _menuSite.Dispatcher.Invoke(new Action(PopMenuMode));
                _menuSite = null;
            }
        }

        private static void PopMenuMode()
        {
            InputManager.Current.PopMenuMode(_menuSite);
        }

        private static void PushMenuMode()
        {
            InputManager.Current.PushMenuMode(_menuSite);
        }

        private static void PushMenuMode(Visual visual)
        {
            _menuSite = PresentationSource.FromVisual(visual);
            // If the element has no presentation source, nothing is pushed and _menuSite stays
            // null, so the next got-focus tries again.
            if (_menuSite != null)
            {
                _menuSite.Dispatcher.Invoke(new Action(PushMenuMode));
            }
        }

        private static void SetupHandlers<T>()
        {
            EventManager.RegisterClassHandler(
                typeof(T),
                Keyboard.PreviewGotKeyboardFocusEvent,
                new KeyboardFocusChangedEventHandler(OnPreviewGotKeyboardFocus));

            EventManager.RegisterClassHandler(
                typeof(T),
                Keyboard.PreviewLostKeyboardFocusEvent,
                new KeyboardFocusChangedEventHandler(OnPreviewLostKeyboardFocus));
        }

        private static bool ShouldHandleGotKeyboardFocus()
        {
            return (_menuSite == null);
        }

        private static bool ShouldHandleLostKeyboardFocus(
            KeyboardFocusChangedEventArgs e)
        {
            return (_menuSite != null)
                && !IsFocusMovingInsideCommandContainer(e.OldFocus, e.NewFocus);
        }
        #endregion
    }
}
