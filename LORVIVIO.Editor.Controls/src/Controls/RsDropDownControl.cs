using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using LORVIVIO.Editor.Controls.Helpers;
using LORVIVIO.Interop.Microsoft.Windows;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the base class for a dropdown control.
    /// </summary>
    public class RsDropDownControl : HeaderedContentControl
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="IsReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty;

        /// <summary>
        /// The value indicating whether this control has a context menu opened on it.
        /// </summary>
        private bool _isContextMenuOpen;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsDropDownControl"/> class.
        /// </summary>
        static RsDropDownControl()
        {
            ComboBox.IsDropDownOpenProperty.AddOwner(
                typeof(RsDropDownControl),
                new FrameworkPropertyMetadata(
                    OnIsDropDownOpenChanged, CoerceIsDropDownOpen));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RsDropDownControl), new FrameworkPropertyMetadata(typeof(RsDropDownControl)));

            // This would prevent mouse wheel events from bubbling down to the scroll viewer item if
            // the dropdown is currently open.
            EventManager.RegisterClassHandler(
                typeof(RsDropDownControl),
                Mouse.MouseWheelEvent,
                new MouseWheelEventHandler(OnMouseWheel),
                true);

            // I have no clue why, but the mouse down event just doesnt work for this control
            // without dirty hacks such as this.
            EventManager.RegisterClassHandler(
                typeof(RsDropDownControl),
                Mouse.LostMouseCaptureEvent,
                new MouseEventHandler(OnLostMouseCapture));

            // Another dirty hack?
            EventManager.RegisterClassHandler(
                typeof(RsDropDownControl),
                Mouse.MouseDownEvent,
                new MouseButtonEventHandler(OnMouseButtonDown), true);

            // Used to capture whether a context menu is opened on this control or not.
            EventManager.RegisterClassHandler(
                typeof(RsDropDownControl),
                ContextMenuService.ContextMenuOpeningEvent,
                new ContextMenuEventHandler(OnContextMenuOpen),
                true);
            // The Opening and Closing handlers only flip a flag. A Closing event without a prior
            // Opening event still leaves the flag false.
            EventManager.RegisterClassHandler(
                typeof(RsDropDownControl),
                ContextMenuService.ContextMenuClosingEvent,
                new ContextMenuEventHandler(OnContextMenuClose),
                true);

            IsReadOnlyProperty =
                DependencyProperty.Register(
                    "IsReadOnly",
                    typeof(bool),
                    typeof(RsDropDownControl),
                    new PropertyMetadata(false));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsDropDownControl"/> class.
        /// </summary>
        public RsDropDownControl()
        {
            // This handler is per instance. WPF routes this event to the element holding capture,
            // which this control does while the dropdown is open.
            Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, OnMouseDownOutsideCapturedElement);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the value indicating whether the drop down is open or not.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(ComboBox.IsDropDownOpenProperty); }
            set { SetValue(ComboBox.IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this control has a context menu opened on it.
        /// </summary>
        private bool IsContextMenuOpen
        {
            get { return _isContextMenuOpen; }
            set { _isContextMenuOpen = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this combo box in read only mode or not.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// When the mouse button is clicked down on while this is the capture element the dropdown
        /// is closed just like a normal combo box.
        /// </summary>
        private static object CoerceIsDropDownOpen(DependencyObject d, object value)
        {
            if ((bool)value)
            {
                RsDropDownControl combobox = (RsDropDownControl)d;

                // Read-only mode forces the value to false whatever is set, so the dropdown can
                // never open.
                if (combobox.IsReadOnly)
                {
                    return false;
                }

                // Opening is refused until the control is loaded, because capture cannot be taken
                // before the control is in a visual tree. The request is then retried once Loaded
                // fires. Each refused request attaches another Loaded handler, and none of them is
                // ever detached.
                if (!combobox.IsLoaded)
                {
                    combobox.Loaded += combobox.OpenOnLoad;
                    return false;
                }
            }

            return value;
        }

        /// <summary>
        /// Called when the context menu attached to this control closes.
        /// </summary>
        /// <param name="sender">
        /// The control the even tis being fired for.
        /// </param>
        /// <param name="e">
        /// A <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private static void OnContextMenuClose(object sender, ContextMenuEventArgs e)
        {
            ((RsDropDownControl)sender).IsContextMenuOpen = false;
        }

        /// <summary>
        /// Called when the context menu attached to this control opens.
        /// </summary>
        /// <param name="sender">
        /// The control the even tis being fired for.
        /// </param>
        /// <param name="e">
        /// A <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private static void OnContextMenuOpen(object sender, ContextMenuEventArgs e)
        {
            ((RsDropDownControl)sender).IsContextMenuOpen = true;
        }

        /// <summary>
        /// Called when the IsDropDownOpen dependency property changes. Sets mouse capture and
        /// focus to this control.
        /// </summary>
        private static void OnIsDropDownOpenChanged(
            object s,
            DependencyPropertyChangedEventArgs e)
        {
            RsDropDownControl combobox = s as RsDropDownControl;
            if (combobox == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // SubTree capture lets elements inside the dropdown keep receiving mouse input,
                // while clicks elsewhere still route through this control.
                Mouse.Capture(combobox, CaptureMode.SubTree);
            }
            else
            {
                if (combobox.IsKeyboardFocusWithin)
                {
                    combobox.Focus();
                }

                // Capture is only released when this control holds it, so capture taken by another
                // element is not stolen.
                if (Mouse.Captured == combobox)
                {
                    Mouse.Capture(null);
                }
            }

            // update the ToolTip job whenever this control state changes
            combobox.CoerceValue(ToolTipService.IsEnabledProperty);
        }

        /// <summary>
        /// Called when the mouse gets captured by another control or this control releases the
        /// mouse capture.
        /// </summary>
        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            RsDropDownControl comboBox = (RsDropDownControl)sender;

            // If the new capture is somewhere below this control, we need to recapture.
            if (Mouse.Captured != comboBox)
            {
                // Release on this control, close popup
                if (e.OriginalSource == comboBox)
                {
                    if (Mouse.Captured == null)
                    {
                        comboBox.Close();
                    }
                    else if (!comboBox.HasDescendant(Mouse.Captured as DependencyObject))
                    {
                        comboBox.Close();
                    }
                }

                // Try to recapture the mouse. This can not be done when the focus change caused
                // this event and when the popup is opened.
                else if (comboBox.HasDescendant(e.OriginalSource as DependencyObject))
                {
                    // This checks the native window capture as well as the WPF capture.
                    // Recapturing while a native window holds capture would fight it.
                    bool isMouseCaptureNull = User32.GetCapture() == System.IntPtr.Zero;

                    if (comboBox.IsDropDownOpen && Mouse.Captured == null && isMouseCaptureNull)
                    {
                        Mouse.Capture(comboBox, CaptureMode.SubTree);
                        e.Handled = true;
                        return;
                    }
                }

                // Release on another element. Could be the top point of the main window.
                else
                {
                    comboBox.Close();
                }
            }
        }

        /// <summary>
        /// Called when the mouse button gets pressed down while over this control.
        /// </summary>
        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            RsDropDownControl comboBox = (RsDropDownControl)sender;

            // If there is a opened context menu on this element, don't send the mouse focus.
            if (!comboBox.IsContextMenuOpen && !comboBox.IsKeyboardFocusWithin)
            {
                comboBox.Focus();
            }

            // Disables the edit box from handling any mouse actions itself. Speed up?
            e.Handled = true;

            // A click whose source is the control itself while it holds capture means the click
            // landed outside its content, so the dropdown closes.
            if (Mouse.Captured == comboBox && e.OriginalSource == comboBox)
            {
                comboBox.Close();
            }
        }

        /// <summary>
        /// When the mouse wheel is turned while the drop down is visible it will close like normal
        /// combo box controls.
        /// </summary>
        private static void OnMouseWheel(object s, MouseWheelEventArgs e)
        {
            RsDropDownControl combobox = s as RsDropDownControl;
            if (combobox == null)
            {
                return;
            }

            if (combobox.IsDropDownOpen)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes the popup for this control.
        /// </summary>
        private void Close()
        {
            if (IsDropDownOpen)
            {
                // SetCurrentValue is used so that any binding on IsDropDownOpen survives closing.
                SetCurrentValue(ComboBox.IsDropDownOpenProperty, false);
            }
        }

        /// <summary>
        /// Called when the mouse button gets pressed down while not over this control but this
        /// control still has the focus.
        /// </summary>
        private void OnMouseDownOutsideCapturedElement(object sender, MouseButtonEventArgs e)
        {
            // If the source is this control, then the press occurred somewhere in the non-client
            // area, like the title bar, border or scroll bar.
            if ((Mouse.Captured == this) && (e.OriginalSource == this))
            {
                Close();
            }
        }

        /// <summary>
        /// Called when this control is loaded so the popup can be opened.
        /// </summary>
        private void OpenOnLoad(object sender, RoutedEventArgs e)
        {
            // Input priority defers the retry until layout and loading have finished. Coercion
            // then re-evaluates the current value, opening the dropdown if it is still set to
            // true.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                (DispatcherOperationCallback)delegate(object param)
                {
                    CoerceValue(ComboBox.IsDropDownOpenProperty);
                    return null;
                },
                null);
        }
        #endregion Methods
    }
} // LORVIVIO.Editor.Controls {Namespace}
