using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Keeps one insert/overtype state for the whole application and pushes it into WPF text
    /// editors through non-public members found by reflection. Initialise must run before any text
    /// box gets focus; until then the cached PropertyInfo fields are null.
    /// </summary>
    public class TypeOverwriteManager
    {
        #region Fields
        /// <summary>
        /// Process-wide state, shared by every window and text box.
        /// </summary>
        private static bool _overtypeMode;

        private static PropertyInfo _overtypeModePropertyInfo;
        private static PropertyInfo _textEditorPropertyInfo;
        #endregion
        /// <summary>
        /// Event raised when the overtype mode is changed
        /// </summary>
        public static event EventHandler OvertypeModeChanged;

        /// <summary>
        /// Gets a value indicating whether the application is currently in overwrite mode.
        /// </summary>
        public static bool OvertypeMode
        {
            get { return _overtypeMode; }
            private set
            {
                if (_overtypeMode != value)
                {
                    _overtypeMode = value;

                    EventHandler handler = OvertypeModeChanged;
                    if (handler != null)
                    {
                        // The sender is null because the state is static. The event is raised only
                        // on a real change, never when the same value is set again.
                        handler(null, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Initialises all the features necessary to add Overtype support to the application.
        /// </summary>
        public static void Initialise()
        {
            // Setup the input handler to remove the focus problems with this handler
            HwndSource.DefaultAcquireHwndFocusInMenuMode = false;

            // Register a class wide event so that whenever a gotfocus changes something that should be
            // defintiely handled
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.TextBox), UIElement.GotFocusEvent,
                new RoutedEventHandler(OnTextControlGotFocus));

            // Register the preview key down handler called everytime a window has been opened
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.PreviewKeyDownEvent,
                new RoutedEventHandler(OnWindowPreviewKeyDown));

            // Store off the reflection info for getting/setting the properties
            Type textBoxBaseType = typeof(TextBoxBase);
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic;
            _textEditorPropertyInfo = textBoxBaseType.GetProperty("TextEditor", bindingFlags);

            // A temporary TextBox gives the concrete type of the internal editor, which the
            // overtype property is looked up on. Creating it needs an STA (UI) thread.
            System.Windows.Controls.TextBox tb = new System.Windows.Controls.TextBox();
            Object value = _textEditorPropertyInfo.GetValue(tb, null);
            Type textEditorType = value.GetType();
            _overtypeModePropertyInfo = textEditorType.GetProperty("_OvertypeMode", bindingFlags);
        }

        /// <summary>
        /// Called when a text control within some form or user control has focus. At this point
        /// the advance text box control should get its overtype mode set.
        /// </summary>
        private static void OnTextControlGotFocus(Object s, RoutedEventArgs e)
        {
            // The focus handler is registered on TextBox only, so other TextBoxBase controls pick
            // up the mode on Insert but not on focus.
            Object value = _textEditorPropertyInfo.GetValue(s, null);
            _overtypeModePropertyInfo.SetValue(value, _overtypeMode, null);
        }

        /// <summary>
        /// Triggered whenever the window catches a PreviewKeyDown event
        /// </summary>
        private static void OnWindowPreviewKeyDown(Object s, RoutedEventArgs e)
        {
            KeyEventArgs ke = e as KeyEventArgs;
            if (ke == null)
            {
                return;
            }

            // Check to see if the insert key was pressed and if it was toggle the overtype property
            // in the global overtype manager
            if (ke.Key == Key.Insert)
            {
                // The mode toggles wherever focus is. Marking the event handled keeps Insert from
                // reaching ordinary key handlers further on.
                OvertypeMode = !TypeOverwriteManager.OvertypeMode;
                e.Handled = true;

                // Check that the control with focus is the text control
                IInputElement control = Keyboard.FocusedElement;
                // Only the focused text control is updated now. Other TextBox controls get the
                // mode when they next gain focus.
                if ((control is TextBoxBase) == false)
                {
                    return;
                }

                Object textEditor = _textEditorPropertyInfo.GetValue(control, null);
                _overtypeModePropertyInfo.SetValue(textEditor, _overtypeMode, null);
            }
        }
    } // LORVIVIO.Editor.Controls.TypeOverwriteManager {Class}
} // LORVIVIO.Editor.Controls {Namespace}
