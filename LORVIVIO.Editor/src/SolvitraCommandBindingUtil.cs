using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Helpers for the command bindings: which key gesture raised a command, and the state a
    /// definition takes once a command raised by a key gesture has run.
    /// </summary>
    internal static class SolvitraCommandBindingUtil
    {
        #region Fields
        private static readonly object _syncRoot = new object();
        private static bool _initialised;
        private static KeyEventArgs _lastKeyDown;
        #endregion

        #region Methods
        /// <summary>
        /// Starts recording the key presses of every element, so the gesture that raised a
        /// command can be found. Runs once.
        /// </summary>
        internal static void Initialise()
        {
            lock (_syncRoot)
            {
                if (_initialised)
                {
                    return;
                }

                EventManager.RegisterClassHandler(
                    typeof(UIElement), Keyboard.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown), true);
                _initialised = true;
            }
        }

        /// <summary>
        /// Gets the key gesture that raised the routed command, or null when the command was not
        /// raised from the keyboard.
        /// </summary>
        internal static KeyGesture GetExecutedKeyGesture(RoutedEventArgs e)
        {
            KeyEventArgs keyArgs = _lastKeyDown;
            if (keyArgs == null || !(InputManager.Current.MostRecentInputDevice is KeyboardDevice))
            {
                return null;
            }

            Key key = keyArgs.Key == Key.System ? keyArgs.SystemKey : keyArgs.Key;
            try
            {
                return new KeyGesture(key, Keyboard.Modifiers);
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Brings the definition's state in line with a command raised by a key gesture: a
        /// toggle takes the new toggle state, a multi command selects or toggles the item bound
        /// to the gesture.
        /// </summary>
        internal static void HandleExecution(CommandDefinition definition, KeyGesture gesture, object parameter)
        {
            if (definition == null || gesture == null)
            {
                return;
            }

            ToggleButtonCommand toggle = definition as ToggleButtonCommand;
            if (toggle != null && parameter is bool)
            {
                toggle.IsToggled = (bool)parameter;
                return;
            }

            MultiCommand multiCommand = definition as MultiCommand;
            if (multiCommand == null || !multiCommand.CanItemsBeSelected)
            {
                return;
            }

            KeyGestureComparer comparer = new KeyGestureComparer();
            IMultiCommandItem item = multiCommand.Items.FirstOrDefault(i => comparer.Equals(i.KeyGesture, gesture));
            if (item == null)
            {
                return;
            }

            if (multiCommand.SelectionMode == MultiCommandSelectionMode.Single)
            {
                multiCommand.SelectedItem = item;
            }
            else
            {
                IMultiCommandParameter multiParameter = parameter as IMultiCommandParameter;
                item.IsToggled = multiParameter != null ? multiParameter.IsToggled : !item.IsToggled;
            }
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            _lastKeyDown = e;
        }
        #endregion
    } // LORVIVIO.Editor.SolvitraCommandBindingUtil {Class}

    /// <summary>
    /// Holds back the reordering of command bar items while priorities change, until the
    /// outermost scope ends.
    /// </summary>
    internal sealed class DelayPriorityChanges : IDisposable
    {
        #region Fields
        private bool _started;
        #endregion

        #region Constructors
        public DelayPriorityChanges()
        {
            if (!SolvitraCommandManager.DelayingPriorityChanges)
            {
                SolvitraCommandManager.DelayingPriorityChanges = true;
                _started = true;
            }
        }
        #endregion

        #region Methods
        public void Dispose()
        {
            if (_started)
            {
                _started = false;
                SolvitraCommandManager.DelayingPriorityChanges = false;
            }
        }
        #endregion
    } // LORVIVIO.Editor.DelayPriorityChanges {Class}
}
