using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Offers keyboard input focus related helpers.
    /// </summary>
    internal static class KeyboardInput
    {
        /// <summary>
        /// A reference to the protected <see cref="KeyboardNavigation.ShowKeyboardCuesProperty"/>.
        /// </summary>
        private static DependencyProperty ShowKeyboardCuesProperty;

        /// <summary>
        /// Gives focus to the first child element of the specified element that can receive
        /// focus.
        /// Note that, if the specified element has a last-focused item, descendants may not be
        /// traversed in document-order.
        /// </summary>
        /// <param name="host">
        /// The element whose children would be focused.
        /// </param>
        /// <returns>
        /// True if the focus request is applied successfully; otherwise false.
        /// </returns>
        public static bool FocusFirstChild(this UIElement host)
        {
            // Descendants are tried in the order GetVisualDescendents returns them, and the first
            // element that accepts focus ends the search.
            foreach (FrameworkElement element in host.GetVisualDescendents<FrameworkElement>())
            {
                bool success;
                // A Selector is focused through its selected or first visible item; if that fails
                // it is still tried below as an ordinary element.
                if (element is Selector selector && MoveFocusToSelector(selector))
                {
                    return true;
                }

                if (element.Focusable)
                {
                    // First moves focus into the element's own scope; when that finds nothing,
                    // Next tries the element that follows it in tab order.
                    success = MoveFocusToFirst(element);
                    if (!success)
                    {
                        success = MoveFocusToNext(element);
                    }

                    if (success)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks to see whether the last input device from the user was the keyboard.
        /// </summary>
        /// <returns>
        /// True if the last input device used was the keyboard; otherwise false.
        /// </returns>
        public static bool IsKeyboardMostRecentInputDevice()
        {
            // Reflects the device of the latest input seen by the input manager; mouse or stylus
            // input makes this false.
            return InputManager.Current.MostRecentInputDevice is KeyboardDevice;
        }

        /// <summary>
        /// Moves the focus to the first focusable element within the specified
        /// container.
        /// </summary>
        /// <param name="element">
        /// The element that is to be focused.
        /// </param>
        /// <returns>
        /// True if the focus request happened successfully; otherwise false.
        /// </returns>
        public static bool MoveFocusToFirst(this UIElement element)
        {
            return element.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        /// <summary>
        /// Moves the focus to the next focusable element within the specified container.
        /// </summary>
        /// <param name="element">
        /// The element that is to be focused.
        /// </param>
        /// <returns>
        /// True if the focus request happened successfully; otherwise false.
        /// </returns>
        public static bool MoveFocusToNext(this UIElement element)
        {
            return element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        /// <summary>
        /// Focuses the specified <see cref="Selector"/> for keyboard interaction.
        /// </summary>
        /// <param name="selector">
        /// The <see cref="Selector"/> to be focused.
        /// </param>
        /// <returns>
        /// True if the focus request happened successfully; otherwise false.
        /// </returns>
        public static bool MoveFocusToSelector(this Selector selector)
        {
            object selectedItem = selector.GetValue(Selector.SelectedItemProperty);
            if (selectedItem != null)
            {
                FrameworkElement element;

                // The selected item may be its own container, as when items are added directly, or
                // a data item whose container has to be looked up.
                if (selector.IsItemItsOwnContainer(selectedItem))
                {
                    element = selectedItem as FrameworkElement;
                }
                else
                {
                    // ContainerFromItem returns null when no container has been generated for the
                    // item, for example while it is virtualized; false is then returned.
                    element = selector.ContainerFromItem(selectedItem) as FrameworkElement;
                }

                // A non-focusable container leaves focus where it was and the method returns
                // false.
                if (element != null && element.Focusable)
                {
                    return element.MoveFocusToFirst();
                }
            }
            else
            {
                // With nothing selected, the first visible container is selected before it is
                // focused, so this call changes the selection as a side effect.
                UIElement container = selector.GetFirstVisibleContainer();
                if (container != null && container.Focusable)
                {
                    Selector.SetIsSelected(container, true);
                    return container.MoveFocusToFirst();
                }
            }

            return false;
        }

        /// <summary>
        /// Sets whether the visual indicators (such as underline or rectangular adorner in some
        /// themes) on the specified element should be shown.
        /// </summary>
        /// <param name="element">
        /// The element to set whether the visuals should be shown.
        /// </param>
        /// <param name="value">
        /// The flag indicating whether the visual indicators should be shown.
        /// </param>
        public static void SetShowKeyboardCues(this UIElement element, bool value)
        {
            // The value is set locally on the element, using the property resolved by reflection
            // below.
            element.SetValue(GetShowKeyboardCuesProperty(), value);
        }

        /// <summary>
        /// Sets whether the target should show its visual cues based on the current state of the
        /// most recent input device.
        /// </summary>
        /// <param name="element">
        /// The target to be updated whose visual cues will be set.
        /// </param>
        /// <returns>
        /// True if the visual cues were shown; otherwise false.
        /// </returns>
        public static bool ShowKeyboardCuesIfKeyboardLastUsed(this UIElement element)
        {
            bool showCues = IsKeyboardMostRecentInputDevice();
            SetShowKeyboardCues(element, showCues);
            return showCues;
        }

        /// <summary>
        /// Returns the container assigned to a specified item.
        /// </summary>
        /// <param name="itemsControl">
        /// The items control to perform the operation on.
        /// </param>
        /// <param name="item">
        /// The specified item.
        /// </param>
        /// <returns>
        /// A dependency object that represents the container assigned to the item.
        /// </returns>
        private static DependencyObject ContainerFromItem(this ItemsControl itemsControl, object item)
        {
            return itemsControl.ItemContainerGenerator.ContainerFromItem(item);
        }

        /// <summary>
        /// Retrieves the <see cref="KeyboardNavigation.ShowKeyboardCuesProperty"/> via
        /// reflection.
        /// </summary>
        /// <returns>
        /// The <see cref="KeyboardNavigation.ShowKeyboardCuesProperty"/>
        /// </returns>
        private static DependencyProperty GetShowKeyboardCuesProperty()
        {
            // The property is looked up once and kept in a static field for later calls.
            if (ShowKeyboardCuesProperty != null)
            {
                return ShowKeyboardCuesProperty;
            }

            // The field is non-public on KeyboardNavigation, so it is reached by name with static
            // and non-public flags; the lookup depends on that exact field name.
            FieldInfo fieldInfo = typeof(KeyboardNavigation).GetField(
                "ShowKeyboardCuesProperty",
                BindingFlags.Static | BindingFlags.NonPublic);

            // GetValue(null) reads a static field; the as cast leaves null if the field holds
            // another type.
            ShowKeyboardCuesProperty = fieldInfo.GetValue(null) as DependencyProperty;
            return ShowKeyboardCuesProperty;
        }
    }
}
