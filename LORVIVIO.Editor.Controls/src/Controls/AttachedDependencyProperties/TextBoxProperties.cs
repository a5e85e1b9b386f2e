using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORVIVIO.Editor.Controls.Helpers;

namespace LORVIVIO.Editor.Controls.AttachedDependencyProperties
{
    /// <summary>
    /// Provides attached dependency properties that provide extended functionality to the
    /// <see cref="T:System.Windows.Controls.TextBox" /> objects.
    /// </summary>
    public static class TextBoxProperties
    {
        /// <summary>
        /// One shared binding instance is added to every text box that suppresses undo. It maps
        /// Ctrl+Z to NotACommand, so the text box's own undo handling never sees the gesture.
        /// </summary>
        private static KeyBinding _undoBinding = new KeyBinding(
            ApplicationCommands.NotACommand,
            new KeyGesture(Key.Z, ModifierKeys.Control));

        /// <summary>
        /// Same as the undo binding but for Ctrl+Y, so the built-in redo is swallowed as well.
        /// </summary>
        private static KeyBinding _redoBinding = new KeyBinding(
            ApplicationCommands.NotACommand,
            new KeyGesture(Key.Y, ModifierKeys.Control));

        /// <summary>
        /// Identifies the <see cref="TextBoxProperties.Active"/> attached dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.RegisterAttached(
            "Active",
            typeof(bool),
            typeof(TextBoxProperties),
            new PropertyMetadata(false, ActivePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="TextBoxProperties.SupportTripleClick"/> attached dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty SupportTripleClickProperty =
            DependencyProperty.RegisterAttached(
                "SupportTripleClick",
                typeof(bool),
                typeof(TextBoxProperties),
                new PropertyMetadata(false, SupportTripleClickChanged));

        /// <summary>
        /// Inherited down the element tree, so setting it on a container reaches every text box
        /// below it. The change handler only acts on elements that are text boxes.
        /// </summary>
        public static readonly DependencyProperty SuppressSystemUndoProperty =
            DependencyProperty.RegisterAttached(
            "SuppressSystemUndo",
            typeof(bool),
            typeof(TextBoxProperties),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, SuppressSystemUndoPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="TextBoxProperties.ScrollToEndWhenChanged"/> attached dependency
        /// property
        /// </summary>
        public static readonly DependencyProperty ScrollToEndWhenChangedProperty =
            DependencyProperty.RegisterAttached(
            "ScrollToEndWhenChanged",
            typeof(bool),
            typeof(TextBoxProperties),
            new PropertyMetadata(false, ScrollToEndWhenChangedPropertyChanged));

        /// <summary>
        /// Gets a value indicating whether the active mode is enabled for the specified
        /// <see cref="T:System.Windows.DependencyObject" /> instance.
        /// </summary>
        /// <param name="element">
        /// The object instance to get the value from.
        /// </param>
        /// <returns>
        /// True if the active mode has been enabled for the specified instance; otherwise, false.
        /// </returns>
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
        [AttachedPropertyBrowsableForType(typeof(TextBox))]
        public static bool GetActive(DependencyObject element)
        {
            return (bool)element.GetValue(ActiveProperty);
        }

        /// <summary>
        /// Gets whether the text box scrolls to its end each time its text changes.
        /// </summary>
        public static bool GetScrollToEndWhenChanged(DependencyObject element)
        {
            return (bool)element.GetValue(ScrollToEndWhenChangedProperty);
        }

        /// <summary>
        /// Gets a value indicating whether the text box will support triple-click when
        /// selecting all the text in the text box for the specified
        /// <see cref="T:System.Windows.DependencyObject" /> instance.
        /// </summary>
        /// <param name="element">
        /// The object instance to get the value from.
        /// </param>
        /// <returns>
        /// True if triple click is supported for the specified instance; otherwise, false.
        /// </returns>
        public static bool GetSupportTripleClick(DependencyObject element)
        {
            return (bool)element.GetValue(SupportTripleClickProperty);
        }

        /// <summary>
        /// Gets whether the built-in undo and redo of the text box are turned off.
        /// </summary>
        public static bool GetSuppressSystemUndo(DependencyObject element)
        {
            return (bool)element.GetValue(SuppressSystemUndoProperty);
        }

        /// <summary>
        /// Gets a value indicating whether the active mode is enabled for the specified
        /// <see cref="T:System.Windows.DependencyObject" /> instance.
        /// </summary>
        /// <param name="element">
        /// The object instance that should have the active mode enabled.
        /// </param>
        /// <param name="value">
        /// True if active mode has been enabled for the specified instance; otherwise, false.
        /// </param>
        public static void SetActive(DependencyObject element, bool value)
        {
            element.SetValue(ActiveProperty, value);
        }

        /// <summary>
        /// Sets whether the text box scrolls to its end each time its text changes.
        /// </summary>
        public static void SetScrollToEndWhenChanged(DependencyObject element, bool value)
        {
            element.SetValue(ScrollToEndWhenChangedProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the text box will support triple-click when
        /// selecting all the text in the text box for the specified
        /// <see cref="T:System.Windows.DependencyObject" /> instance.
        /// </summary>
        /// <param name="element">
        /// The object instance that should have triple click enabled.
        /// </param>
        /// <param name="value">
        /// True if triple click is supported for the specified instance; otherwise, false.
        /// </param>
        public static void SetSupportTripleClick(DependencyObject element, bool value)
        {
            element.SetValue(SupportTripleClickProperty, value);
        }

        /// <summary>
        /// Sets whether the built-in undo and redo are turned off. Setting it to false does not
        /// restore them, because the change handler ignores the new value.
        /// </summary>
        public static void SetSuppressSystemUndo(DependencyObject element, bool value)
        {
            element.SetValue(SuppressSystemUndoProperty, value);
        }

        /// <summary>
        /// Called when the <see cref="ActiveProperty"/> is changed.
        /// </summary>
        /// <param name="d">
        /// The dependency property whose value has changed.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        private static void ActivePropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that are not text boxes are ignored, so the property can sit on any element
            // without error.
            TextBox textBox = d as TextBox;
            if (textBox == null)
            {
                return;
            }

            // The "as bool?" cast turns a non-bool or null value into the detach branch instead of
            // throwing.
            if ((e.NewValue as bool?) == true)
            {
                textBox.GotKeyboardFocus += OnGotKeyboardFocus;
                textBox.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            }
            else
            {
                textBox.GotKeyboardFocus -= OnGotKeyboardFocus;
                textBox.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Selects all the text whenever keyboard focus arrives, whether from tabbing or from a
        /// click.
        /// </summary>
        private static void OnGotKeyboardFocus(object s, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// A first click on an unfocused text box gives it focus and is then marked handled. The
        /// caret placement the click would make cannot undo the select-all from the focus handler.
        /// Later clicks behave normally.
        /// </summary>
        private static void OnMouseLeftButtonDown(object s, MouseButtonEventArgs e)
        {
            // The sender is taken through GetVisualAncestorOrSelf, so a sender inside the text
            // box's visual tree also resolves to the text box.
            TextBox textBox = (s as DependencyObject).GetVisualAncestorOrSelf<TextBox>();
            if (textBox == null)
            {
                return;
            }

            if (!textBox.IsKeyboardFocusWithin)
            {
                textBox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// ClickCount is 3 only on a third click that comes fast enough after the second; it then
        /// selects the whole text.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDown(object s, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 3)
            {
                ((TextBox)s).SelectAll();
            }
        }

        /// <summary>
        /// Called when the value for the <see cref="SupportTripleClickProperty"/> has
        /// changed for the specified <see cref="T:System.Windows.DependencyObject" />.
        /// </summary>
        /// <param name="d">
        /// The dependency object that the property change value applies to.
        /// </param>
        /// <param name="e">
        /// The event arguments containing the new value and the old value.
        /// </param>
        private static void SupportTripleClickChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox text = d as TextBox;
            if (text == null)
            {
                return;
            }

            if ((e.NewValue as bool?) == true)
            {
                text.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            }
            else
            {
                text.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            }
        }

        private static void SuppressSystemUndoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox text = d as TextBox;
            if (text == null)
            {
                return;
            }

            // Undo is disabled and the limit set to zero so the text box keeps no undo stack of
            // its own. The key bindings below stop the shortcuts too.
            text.IsUndoEnabled = false;
            text.UndoLimit = 0;
            // These are added again on every change of the property, so toggling it more than once
            // adds the same bindings repeatedly.
            text.InputBindings.Add(_undoBinding);
            text.InputBindings.Add(_redoBinding);
        }

        private static void ScrollToEndWhenChangedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox text = d as TextBox;
            if (text == null)
            {
                return;
            }

            // This is a direct unboxing cast; a null new value would throw here. The other
            // handlers use a nullable check instead.
            if ((bool)e.NewValue)
            {
                text.TextChanged += ScrollToEndOnTextChanged;
            }
            else
            {
                text.TextChanged -= ScrollToEndOnTextChanged;
            }
        }

        private static void ScrollToEndOnTextChanged(object sender, TextChangedEventArgs e)
        {
            ((TextBox)sender)?.ScrollToEnd();
        }
    } // LORVIVIO.Editor.Controls.AttachedDependencyProperties.TextBoxProperties {Static Class}
} // LORVIVIO.Editor.Controls.AttachedDependencyProperties {Namespace}
