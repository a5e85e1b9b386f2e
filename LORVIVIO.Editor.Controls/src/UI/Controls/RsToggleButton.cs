using System;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;
using EventArgs = System.EventArgs;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a button that can be toggled between on and off.
    /// </summary>
    public class RsToggleButton : RsButtonBase
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="CheckedCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckedCommandProperty;

        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Identifies the <see cref="CommandTarget"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty;

        /// <summary>
        /// Identifies the <see cref="IsChecked"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty;

        /// <summary>
        /// Identifies the <see cref="SizeMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeModeProperty;

        /// <summary>
        /// Identifies the <see cref="ToggledCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToggledCommandProperty;

        /// <summary>
        /// Identifies the <see cref="UncheckedCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UncheckedCommandProperty;

        /// <summary>
        /// Identifies the <see cref="VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;

        /// <summary>
        /// Identifies the <see cref="WrapText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WrapTextProperty;

        // Property definitions
        private static readonly DependencyProperty<RsToggleButton, ICommand> _checkedCommand;

        // The routed event that gets raised when the checked state of this button changes to true.
        private static readonly RoutedEvent<RsToggleButton, ToggleButtonCheckedEventArgs>
            _checkedEvent;

        /// <summary>
        /// Each static field pairs with a public identifier field and is assigned in the static
        /// constructor. The public field must be read from the typed field only after Initialise
        /// has run.
        /// </summary>
        private static readonly DependencyProperty<RsToggleButton, object> _commandParameter;
        private static readonly DependencyProperty<RsToggleButton, IInputElement> _commandTarget;
        private static readonly DependencyProperty<RsToggleButton, bool> _isChecked;
        private static readonly DependencyProperty<RsToggleButton, SizeMode> _sizeMode;

        private static readonly DependencyProperty<RsToggleButton, ICommand> _toggledCommand;

        // The routed event that gets raised when the checked state of this button changes.
        private static readonly RoutedEvent<RsToggleButton, ToggleButtonToggledEventArgs>
            _toggledEvent;

        private static readonly DependencyProperty<RsToggleButton, ICommand> _uncheckedCommand;

        // The routed event that gets raised when the checked state of this button changes to false.
        private static readonly RoutedEvent<RsToggleButton, ToggleButtonUncheckedEventArgs>
            _uncheckedEvent;

        private static readonly DependencyProperty<RsToggleButton, VisualStates> _visualState;
        private static readonly DependencyProperty<RsToggleButton, bool> _wrapText;

        /// <summary>
        /// This holds the command the next click would run: CheckedCommand while unchecked,
        /// UncheckedCommand while checked. Its CanExecuteChanged subscription follows it through
        /// OnActiveCommandChanged.
        /// </summary>
        private ICommand _activeCommand;

        /// <summary>
        /// Identifies the <see cref="Checked"/> routed event.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent;

        /// <summary>
        /// Identifies the <see cref="Toggled"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ToggledEvent;

        /// <summary>
        /// Identifies the <see cref="Unchecked"/> routed event.
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="RsToggleButton"/> class.
        /// </summary>
        static RsToggleButton()
        {
            // CheckedCommand, UncheckedCommand and ToggledCommand callbacks receive the old and
            // new values so that CanExecuteChanged subscriptions can be moved. CommandParameter
            // and CommandTarget only need a CanExecute refresh.
            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, ICommand>(
                ref _checkedCommand, "CheckedCommand", null, OnCheckedCommandChanged);
            CheckedCommandProperty = _checkedCommand.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, object>(
                ref _commandParameter, "CommandParameter", null, OnCommandParameterChanged);
            CommandParameterProperty = _commandParameter.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, IInputElement>(
                ref _commandTarget, "CommandTarget", null, OnCommandTargetChanged);
            CommandTargetProperty = _commandTarget.Property;

            // IsChecked binds two-way by default, so a click writes the toggled state back to a
            // bound source.
            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, bool>(
                ref _isChecked,
                "IsChecked",
                OnIsCheckedChanged,
                PropertyOptions.BindsTwoWayByDefault);

            IsCheckedProperty = _isChecked.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, SizeMode>(
                ref _sizeMode, "SizeMode", SizeMode.Normal);
            SizeModeProperty = _sizeMode.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, ICommand>(
                ref _toggledCommand, "ToggledCommand", OnToggledCommandChanged);
            ToggledCommandProperty = _toggledCommand.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, ICommand>(
                ref _uncheckedCommand, "UncheckedCommand", null, OnUncheckedCommandChanged);
            UncheckedCommandProperty = _uncheckedCommand.Property;

            // VisualState is read-only. It changes only through the private setter, which is
            // driven by UpdateVisualState.
            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, VisualStates>(
                ref _visualState, "VisualState", VisualStates.Rest, PropertyOptions.ReadOnly);

            VisualStateProperty = _visualState.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsToggleButton, bool>(ref _wrapText, "WrapText");
            WrapTextProperty = _wrapText.Property;

            // Routed event initialisations.
            RoutedEventExtensions.InitialiseBubbleEvent<RsToggleButton, ToggleButtonCheckedEventArgs>(
                ref _checkedEvent, "Checked");
            CheckedEvent = _checkedEvent.Event;

            RoutedEventExtensions.InitialiseBubbleEvent<RsToggleButton, ToggleButtonToggledEventArgs>(
                ref _toggledEvent, "Toggled");
            ToggledEvent = _toggledEvent.Event;

            RoutedEventExtensions.InitialiseBubbleEvent<RsToggleButton, ToggleButtonUncheckedEventArgs>(
                ref _uncheckedEvent, "Unchecked");
            UncheckedEvent = _uncheckedEvent.Event;

            // This points the default style key at this type, so the control picks up its own
            // theme style rather than the base button's.
            DependencyPropertyOverrideExtensions.OverrideDefaultValue<RsToggleButton>(
                FrameworkElement.DefaultStyleKeyProperty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsToggleButton"/> class.
        /// </summary>
        public RsToggleButton()
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the <see cref="IsChecked"/> dependency property changes its value to
        /// true.
        /// </summary>
        public event UIEventHandler<RsToggleButton, ToggleButtonCheckedEventArgs> Checked
        {
            add { _checkedEvent.Add(this, value); }
            remove { _checkedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Occurs when the <see cref="IsChecked"/> dependency property changes its value to either
        /// true or false.
        /// </summary>
        public event UIEventHandler<RsToggleButton, ToggleButtonToggledEventArgs> Toggled
        {
            add { _toggledEvent.Add(this, value); }
            remove { _toggledEvent.Remove(this, value); }
        }

        /// <summary>
        /// Occurs when the <see cref="IsChecked"/> dependency property changes its value to
        /// false.
        /// </summary>
        public event UIEventHandler<RsToggleButton, ToggleButtonUncheckedEventArgs> Unchecked
        {
            add { _uncheckedEvent.Add(this, value); }
            remove { _uncheckedEvent.Remove(this, value); }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the command that gets executed when the this toggle button becomes
        /// checked.
        /// </summary>
        public ICommand CheckedCommand
        {
            get { return _checkedCommand.GetValue(this); }
            set { _checkedCommand.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets an user defined object value that is passed to the command when this
        /// toggle button is passing commands.
        /// </summary>
        public object CommandParameter
        {
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a input element that the command should be passed bound to when this
        /// toggle button passes a command to its binding. This is a XAML and dependency property.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return _commandTarget.GetValue(this); }
            set { _commandTarget.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this toggle button is currently in its checked
        /// state.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked.GetValue(this); }
            set { _isChecked.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this button element will reserve enough space
        /// for normal or large icons. This is a XAML and dependency property.
        /// </summary>
        public SizeMode SizeMode
        {
            get { return _sizeMode.GetValue(this); }
            set { _sizeMode.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the command that gets executed regardless of what state this toggle button
        /// is in.
        /// </summary>
        public ICommand ToggledCommand
        {
            get { return _toggledCommand.GetValue(this); }
            set { _toggledCommand.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the command that gets executed when the this toggle button becomes
        /// unchecked.
        /// </summary>
        public ICommand UncheckedCommand
        {
            get { return _uncheckedCommand.GetValue(this); }
            set { _uncheckedCommand.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating the visual state of this toggle button control.
        /// </summary>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            private set { _visualState.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text should be wrapped in this button
        /// element.
        /// </summary>
        public bool WrapText
        {
            get { return _wrapText.GetValue(this); }
            set { _wrapText.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the command that its currently bound to this button based on the
        /// <see cref="IsChecked"/> state.
        /// </summary>
        private ICommand ActiveCommand
        {
            get { return _activeCommand; }
            set
            {
                // The equality guard avoids removing and re-adding the same CanExecuteChanged
                // handler when the active command is reassigned unchanged.
                if (value == _activeCommand)
                {
                    return;
                }

                ICommand oldValue = _activeCommand;
                _activeCommand = value;
                OnActiveCommandChanged(oldValue, value);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Raises the <see cref="Checked"/> routed event.
        /// </summary>
        /// <param name="e">
        /// The event arugments to pass with the event.
        /// </param>
        protected virtual void OnChecked(ToggleButtonCheckedEventArgs e)
        {
            // The routed event is raised before the command runs, so handlers see the state change
            // first.
            _checkedEvent.Raise(this, e);
            ExecuteCommand(CheckedCommand);
        }

        /// <summary>
        /// Processes click events that occur in this button.
        /// </summary>
        protected sealed override void OnClick()
        {
            // SetCurrentValue flips the state without replacing a binding or style value on
            // IsChecked. A plain SetValue would break a two-way binding on the first click.
            _isChecked.SetCurrentValue(this, BooleanBoxes.Box(!IsChecked));
        }

        /// <summary>
        /// Called when the <see cref="RsToggleButton.IsEnabled"/> property changes in this button
        /// element.
        /// </summary>
        protected sealed override void OnIsEnabledChanged()
        {
            // The visual state depends on IsEnabled, IsPressed, IsMouseOver and IsChecked. Each
            // change hook recalculates it, and IsChecked does so in OnIsCheckedChanged.
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the <see cref="RsToggleButton.IsMouseOver"/> property changes in this button
        /// element.
        /// </summary>
        protected sealed override void OnIsMouseOverChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the <see cref="RsToggleButton.IsPressed"/> property changes in this button
        /// element.
        /// </summary>
        protected sealed override void OnIsPressedChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Raises the <see cref="Toggled"/> routed event.
        /// </summary>
        /// <param name="e">
        /// The event arguments to pass with the event.
        /// </param>
        protected virtual void OnToggled(ToggleButtonToggledEventArgs e)
        {
            _toggledEvent.Raise(this, e);
            ExecuteCommand(ToggledCommand);
        }

        /// <summary>
        /// Raises the <see cref="Unchecked"/> routed event.
        /// </summary>
        /// <param name="e">
        /// The event arguments to pass with the event.
        /// </param>
        protected virtual void OnUnchecked(ToggleButtonUncheckedEventArgs e)
        {
            _uncheckedEvent.Raise(this, e);
            ExecuteCommand(UncheckedCommand);
        }

        /// <summary>
        /// Called when the <see cref="CheckedCommand"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        /// <param name="oldValue">
        /// The previous value of the dependency property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the dependency property.
        /// </param>
        private static void OnCheckedCommandChanged(
            DependencyObject source,
            ICommand oldValue,
            ICommand newValue)
        {
            ((RsToggleButton)source).OnCheckedCommandChanged(newValue);
        }

        /// <summary>
        /// Called when the <see cref="CommandParameter"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        private static void OnCommandParameterChanged(DependencyObject source)
        {
            ((RsToggleButton)source).UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="CommandTarget"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        private static void OnCommandTargetChanged(DependencyObject source)
        {
            ((RsToggleButton)source).UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="IsChecked"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        /// <param name="oldValue">
        /// The previous value of the dependency property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the dependency property.
        /// </param>
        private static void OnIsCheckedChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            ((RsToggleButton)source).OnIsCheckedChanged(newValue);
        }

        /// <summary>
        /// Called when the <see cref="ToggledCommand"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        /// <param name="oldValue">
        /// The previous value of the dependency property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the dependency property.
        /// </param>
        private static void OnToggledCommandChanged(
            DependencyObject source,
            ICommand oldValue,
            ICommand newValue)
        {
            ((RsToggleButton)source).OnToggledCommandChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the <see cref="UncheckedCommand"/> dependency property changes.
        /// </summary>
        /// <param name="source">
        /// The object on which the dependency property has changed.
        /// </param>
        /// <param name="oldValue">
        /// The previous value of the dependency property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the dependency property.
        /// </param>
        private static void OnUncheckedCommandChanged(
            DependencyObject source,
            ICommand oldValue,
            ICommand newValue)
        {
            ((RsToggleButton)source).OnUncheckedCommandChanged(newValue);
        }

        /// <summary>
        /// Calculates the current visual state of this toggle button instance based on
        /// the current values of the button properties.
        /// </summary>
        /// <returns>
        /// The current visual state of this toggle button instance based on the current
        /// values of the button properties.
        /// </returns>
        private VisualStates CalculateVisualState()
        {
            // States are checked in priority order: disabled, then pressed, then hover, then rest.
            // Each has a checked variant, so a disabled button never shows hover or pressed.
            if (!IsEnabled)
            {
                if (!IsChecked)
                {
                    return VisualStates.Disabled;
                }

                return VisualStates.CheckedDisabled;
            }

            if (IsPressed)
            {
                if (!IsChecked)
                {
                    return VisualStates.Pressed;
                }

                return VisualStates.CheckedPressed;
            }

            if (IsMouseOver)
            {
                if (!IsChecked)
                {
                    return VisualStates.Hover;
                }

                return VisualStates.CheckedHover;
            }

            if (!IsChecked)
            {
                return VisualStates.Rest;
            }

            return VisualStates.Checked;
        }

        /// <summary>
        /// Execute the specified command.
        /// </summary>
        /// <param name="command">
        /// The command that should be executed.
        /// </param>
        private void ExecuteCommand(ICommand command)
        {
            // A null command is a no-op, so any of the three command properties may be left unset.
            if (command == null)
            {
                return;
            }

            object parameter = CommandParameter;
            RoutedCommand routed;
            // Routed commands need an input element to route from. CommandTarget is used when set;
            // otherwise the button itself is the origin.
            if ((routed = command as RoutedCommand) != null)
            {
                IInputElement element = CommandTarget ?? this;
                // CanExecute is checked again just before Execute, so a command that became
                // unavailable since the last refresh is skipped silently.
                if (routed.CanExecute(parameter, element))
                {
                    routed.Execute(parameter, element);
                }
            }
            else if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Performs the setup/teardown for connecting to the <see cref="ActiveCommand"/> can
        /// execute changed events.
        /// </summary>
        /// <param name="oldCommand">
        /// The old value of the <see cref="ActiveCommand"/> property.
        /// </param>
        /// <param name="newCommand">
        /// The new value of the <see cref="ActiveCommand"/> property.
        /// </param>
        private void OnActiveCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            // ActiveCommand and ToggledCommand use different handler delegates. Removing one
            // subscription therefore never removes the other when both properties hold the same
            // command.
            OnCommandChanged(oldCommand, newCommand, OnCanExecuteChanged);
        }

        /// <summary>
        /// Represents the handler that is invoked when the can execute action that this button
        /// is currently bound too has changed.
        /// </summary>
        /// <param name="sender">
        /// The object that sent the event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="CheckedCommand"/> dependency property changes to that the
        /// active command can be updated if the <see cref="IsChecked"/> property is currently
        /// false.
        /// </summary>
        /// <param name="newValue">
        /// The new value of the <see cref="CheckedCommand"/> dependency property.
        /// </param>
        private void OnCheckedCommandChanged(ICommand newValue)
        {
            // CheckedCommand is only the active command while unchecked. While checked, the new
            // value is just stored until the next uncheck makes it active.
            if (!IsChecked)
            {
                ActiveCommand = newValue;
            }
        }

        /// <summary>
        /// Performs the general setup/teardown for connecting to change events.
        /// </summary>
        /// <param name="oldCommand">
        /// The old value of the command property that has changed.
        /// </param>
        /// <param name="newCommand">
        /// The new value of the command property that has changed.
        /// </param>
        /// <param name="handler">
        /// The event handler to add/remove to the associated events.
        /// </param>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand, EventHandler<EventArgs> handler)
        {
            if (oldCommand != null)
            {
                // CanExecuteChangedEventManager is a WPF weak event manager, so a command that
                // outlives the button does not keep it alive. The old handler must still be
                // removed, or stale CanExecute changes would keep refreshing this button.
                CanExecuteChangedEventManager.RemoveHandler(oldCommand, handler);
            }

            if (newCommand != null)
            {
                CanExecuteChangedEventManager.AddHandler(newCommand, handler);
            }

            // The refresh runs even when both commands are null, so CanExecute reflects the new
            // combination immediately.
            UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="IsChecked"/> dependency property changes.
        /// </summary>
        /// <param name="isChecked">
        /// The new value of the <see cref="IsChecked"/> dependency property.
        /// </param>
        private void OnIsCheckedChanged(bool isChecked)
        {
            // Order matters here. The Checked or Unchecked event and its command run first, and
            // only then is ActiveCommand swapped to the opposite command. Toggled runs last, with
            // the new state.
            if (isChecked)
            {
                OnChecked(new ToggleButtonCheckedEventArgs(this));
                // Once checked, the next click will uncheck, so UncheckedCommand becomes the
                // command whose CanExecute gates the button.
                ActiveCommand = UncheckedCommand;
            }
            else
            {
                OnUnchecked(new ToggleButtonUncheckedEventArgs(this));
                ActiveCommand = CheckedCommand;
            }

            OnToggled(new ToggleButtonToggledEventArgs(this, isChecked));
            UpdateVisualState();
        }

        /// <summary>
        /// Represents the handler that is invoked when the can execute action that the toggle
        /// command is currently bound too has changed.
        /// </summary>
        /// <param name="sender">
        /// The object that sent the event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void OnToggledCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        /// <summary>
        /// Performs the setup/teardown for binding to the can execute changed event.
        /// </summary>
        /// <param name="oldCommand">
        /// The old value of the <see cref="ToggledCommand"/> property.
        /// </param>
        /// <param name="newCommand">
        /// The new value of the <see cref="ToggledCommand"/> property.
        /// </param>
        private void OnToggledCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            OnCommandChanged(oldCommand, newCommand, OnToggledCanExecuteChanged);
        }

        /// <summary>
        /// Called when the <see cref="UncheckedCommand"/> dependency property changes to that the
        /// active command can be updated if the <see cref="IsChecked"/> property is currently
        /// true.
        /// </summary>
        /// <param name="newValue">
        /// The new value of the <see cref="UncheckedCommand"/> dependency property.
        /// </param>
        private void OnUncheckedCommandChanged(ICommand newValue)
        {
            // UncheckedCommand only becomes active while checked, mirroring
            // OnCheckedCommandChanged.
            if (IsChecked)
            {
                ActiveCommand = newValue;
            }
        }

        /// <summary>
        /// Updates the local can execute state of this toggle button instance.
        /// </summary>
        private void UpdateCanExecute()
        {
            object parameter = CommandParameter;
            IInputElement target = CommandTarget;
            bool value = false;
            // The button is executable only when both ToggledCommand and the currently active
            // command report that they can execute with the same parameter and target.
            if (InputExtensions.CanExecute(this, ToggledCommand, parameter, target) && InputExtensions.CanExecute(this, ActiveCommand, parameter, target))
            {
                value = true;
            }

            CanExecute = value;
        }

        /// <summary>
        /// Updates the <see cref="VisualState"/> dependency property of this toggle button.
        /// </summary>
        private void UpdateVisualState()
        {
            VisualState = CalculateVisualState();
        }
        #endregion

        #region Enumerations
        /// <summary>
        /// Defines the different visual states of a RsToggleButton control.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// Represents the visual state when the control is at rest.
            /// </summary>
            Rest,

            /// <summary>
            /// Represents the visual state when the control is at rest and the button is checked.
            /// </summary>
            Checked,

            /// <summary>
            /// Represents the visual state when the mouse button is over the control.
            /// </summary>
            Hover,

            /// <summary>
            /// Represents the visual state when the mouse button is over the control and the button
            /// is checked.
            /// </summary>
            CheckedHover,

            /// <summary>
            /// Represents the visual state when the control has been pressed.
            /// </summary>
            Pressed,

            /// <summary>
            /// Represents the visual state when the toggle button is currently checked and the
            /// button has been pressed.
            /// </summary>
            CheckedPressed,

            /// <summary>
            /// Represents the visual state when the control is currently disabled.
            /// </summary>
            Disabled,

            /// <summary>
            /// Represents the visual state when the control is currently checked and disabled.
            /// </summary>
            CheckedDisabled
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.RsToggleButton {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
