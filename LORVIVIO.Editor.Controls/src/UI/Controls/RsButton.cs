using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using LORVIVIO.Base.Logging;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a control that can have a custom defaulted visual, as well as the custom
    /// visual states.
    /// </summary>
    public class RsButton : Primitives.RsButtonBase
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="ClickEvent"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ClickEvent;

        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;

        /// <summary>
        /// Identifies the <see cref="CommandTarget"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty;

        /// <summary>
        /// Identifies the <see cref="IsCancel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCancelProperty;

        /// <summary>
        /// Identifies the <see cref="IsDefaultedVisualStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDefaultedVisualStyleProperty;

        /// <summary>
        /// Identifies the <see cref="IsDefault"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty;

        /// <summary>
        /// Identifies the <see cref="SizeMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SizeModeProperty;

        /// <summary>
        /// Identifies the <see cref="VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;

        /// <summary>
        /// Identifies the <see cref="WrapText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WrapTextProperty;

        private static readonly RoutedEvent<RsButton, ButtonClickEventArgs> _clickEvent;
        private static readonly DependencyProperty<RsButton, ICommand> _command;
        private static readonly DependencyProperty<RsButton, object> _commandParameter;
        private static readonly DependencyProperty<RsButton, IInputElement> _commandTarget;
        private static readonly DependencyProperty<RsButton, bool> _isCancel;
        private static readonly DependencyProperty<RsButton, bool> _isDefault;
        private static readonly DependencyProperty<RsButton, Style> _isDefaultedVisualStyle;
        private static readonly DependencyProperty<RsButton, SizeMode> _sizeMode;
        private static readonly DependencyProperty<RsButton, VisualStates> _visualState;
        private static readonly DependencyProperty<RsButton, bool> _wrapText;
        private readonly AdornerVisualizer _defaultedVisualizer;
        #endregion Fields

        #region Constructors

        static RsButton()
        {
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _command,
                "Command",
                null,
                new PropertyChangedDelegate<ICommand>(OnCommandChanged));
            CommandProperty = _command.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _commandParameter,
                "CommandParameter",
                null,
                new PropertyChangedDelegate(OnCommandParameterChanged));
            CommandParameterProperty = _commandParameter.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                 ref _commandTarget,
                 "CommandTarget",
                 null,
                 new PropertyChangedDelegate(OnCommandTargetChanged));
            CommandTargetProperty = _commandTarget.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isCancel,
                "IsCancel",
                new PropertyChangedDelegate<bool>(OnIsCancelChanged));
            IsCancelProperty = _isCancel.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isDefault,
                "IsDefault",
                new PropertyChangedDelegate<bool>(OnIsDefaultChanged));
            IsDefaultProperty = _isDefault.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _isDefaultedVisualStyle,
                "IsDefaultedVisualStyle");
            IsDefaultedVisualStyleProperty = _isDefaultedVisualStyle.Property;
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _sizeMode,
                "SizeMode",
                SizeMode.Normal);
            SizeModeProperty = _sizeMode.Property;
            // VisualState is registered read-only, and only the private setter in
            // UpdateVisualState writes it. Styles can bind to it but cannot set it.
            DependencyPropertyInitialiseExtensions.Initialise(
                ref _visualState,
                "VisualState",
                VisualStates.Rest,
                PropertyOptions.ReadOnly);
            VisualStateProperty = _visualState.Property;
            DependencyPropertyInitialiseExtensions.Initialise(ref _wrapText, "WrapText");
            WrapTextProperty = _wrapText.Property;

            // Click bubbles, so containers can handle clicks from many buttons in one place.
            RoutedEventExtensions.InitialiseBubbleEvent(ref _clickEvent, "Click");
            ClickEvent = _clickEvent.Event;

            // Default style lookup is keyed to RsButton, so the theme must provide a style for
            // this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsButton>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsButton"/> class.
        /// </summary>
        public RsButton()
        {
            // There is one visualizer per button. It draws the defaulted highlight in the style
            // given by IsDefaultedVisualStyle, and that style may be null.
            _defaultedVisualizer = new AdornerVisualizer(this);
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Occurs when a ButtonBase is clicked.
        /// </summary>
        public event UIEventHandler<RsButton, ButtonClickEventArgs> Click
        {
            add { _clickEvent.Add(this, value); }
            remove { _clickEvent.Remove(this, value); }
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Gets or sets the command to invoke when this button is pressed.
        /// </summary>
        /// <remarks>
        /// Note that this is a dependency property. When it is valid, this property always
        /// returns a valid value. If the command is not specified it returns
        /// <c>null</c>.
        /// </remarks>
        /// <value>
        /// Represents a command to invoke when this button is pressed.
        /// </value>
        public ICommand Command
        {
            get { return _command.GetValue(this); }
            set { _command.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the parameter that is to be passed to the command.
        /// </summary>
        /// <remarks>
        /// Note that this is a dependency property. When it is valid, this property always
        /// returns a valid value. If the parameter is not specified it returns <c>null</c>.
        /// </remarks>
        /// <value>
        /// The parameter to pass to the command; if no command parameter is specified,
        /// returns <c>null</c>.
        /// </value>
        public object CommandParameter
        {
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the element on which to raise the specified command.
        /// </summary>
        /// <remarks>
        /// Note that this is a dependency property This property only has meaning if the
        /// <see cref="Command"/> property is set to a valid command. If the target element is
        /// not specified it returns <c>null</c> in such a scenario.
        /// </remarks>
        /// <value>
        /// The element on which the command is to be raised if the command has been specified;
        /// if no element has been specified for the command this returns <c>null</c>.
        /// </value>
        public IInputElement CommandTarget
        {
            get { return _commandTarget.GetValue(this); }
            set { _commandTarget.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this button is a Cancel button.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Note that this is a dependency property. When it is valid, this property always
        /// returns a valid value. The default value is <c>false</c>.
        /// </para>
        /// <para>
        /// When <c>true</c>, the user can activate the action defined for the button solely by
        /// pressing the escape key on the keyboard if no other control has keyboard focus
        /// (regardless of which control has logical focus). At most one button on a window can
        /// be an escape button. Button will show up as cancel button.
        /// </para>
        /// </remarks>
        /// <value>
        /// <c>true</c> if the user can activate the action defined for the button solely by
        /// pressing the escape key on the keyboard if no other control has keyboard focus;
        /// otherwise, <c>false</c>.
        /// </value>
        public bool IsCancel
        {
            get { return _isCancel.GetValue(this); }
            set { _isCancel.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the button is the default button or not.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Note that this is a dependency property. When it is valid, this property always
        /// returns a valid value. The default value is <c>false</c>.
        /// </para>
        /// <para>
        /// When <c>true</c>, the user can activate the action defined for the button solely by
        /// pressing the enter key on the keyboard if no other control which accepts a return
        /// has keyboard focus (regardless of which control has logical focus). At most one
        /// button on a window can be an enter button. Button will show up as default button.
        /// </para>
        /// </remarks>
        /// <value>
        /// <c>true</c> if the button is the default button; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault
        {
            get { return _isDefault.GetValue(this); }
            set { _isDefault.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the visual style to use when this control instance is in its defaulted
        /// state.
        /// </summary>
        /// <remarks>
        /// Note that this is a dependency property When it is valid, this property always
        /// returns a valid value. The default value is <c>null</c>.
        /// </remarks>
        /// <value>
        /// The visual style to use when this control is in its defaulted state.
        /// </value>
        public Style IsDefaultedVisualStyle
        {
            get { return _isDefaultedVisualStyle.GetValue(this); }
            set { _isDefaultedVisualStyle.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates the size to show the controls.
        /// </summary>
        /// <remarks>
        /// This is just used as a hint for when in a toolbar.
        /// </remarks>
        /// <value>
        /// A value indicating the size mode to show the controls.
        /// </value>
        public SizeMode SizeMode
        {
            get { return _sizeMode.GetValue(this); }
            set { _sizeMode.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating the current visual state for this control.
        /// </summary>
        /// <value>
        /// A value indicating the current visual state for this control.
        /// </value>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            private set { _visualState.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to wrap the text in this control.
        /// </summary>
        /// <value>
        /// A value indicating whether to wrap the text in this control.
        /// </value>
        public bool WrapText
        {
            get { return _wrapText.GetValue(this); }
            set { _wrapText.SetValue(this, value); }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether the specified input event args ares related to focus.
        /// </summary>
        /// <param name="e">
        /// An System.Windows.Input.InputEventArgs that contains the event data to check.
        /// </param>
        /// <returns>
        /// True if the specified input event args are for focus events, otherwise false.
        /// </returns>
        private static bool ContainsFocusEvent(InputEventArgs e)
        {
            RoutedEvent routedEvent = e.RoutedEvent;
            return routedEvent == Keyboard.GotKeyboardFocusEvent ||
                routedEvent == Keyboard.LostKeyboardFocusEvent;
        }

        /// <summary>
        /// The scope comes back through the access-key event's Scope field. Two elements share a
        /// scope exactly when the returned objects are equal by reference.
        /// </summary>
        private static object GetFocusScope(IInputElement element)
        {
            AccessKeyPressedEventArgs accessKey = new AccessKeyPressedEventArgs();
            element.RaiseEvent(accessKey);
            return accessKey.Scope;
        }

        /// <summary>
        /// Called when the <see cref="Command"/> dependency property needs to be changed.
        /// </summary>
        /// <param name="source">
        /// The source object which the property belongs to.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnCommandChanged(
            DependencyObject source, ICommand oldValue, ICommand newValue)
        {
            RsButton button = (RsButton)source;
            button.OnCommandChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the <see cref="CommandParameter"/> dependency property needs to be
        /// changed.
        /// </summary>
        /// <param name="source">
        /// The source object which the property belongs to.
        /// </param>
        private static void OnCommandParameterChanged(DependencyObject source)
        {
            RsButton button = (RsButton)source;
            // A different parameter can change whether the command can run, so availability is
            // queried again.
            button.UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="CommandTarget"/> dependency property needs to be changed.
        /// </summary>
        /// <param name="source">
        /// The source object which the property belongs to.
        /// </param>
        private static void OnCommandTargetChanged(DependencyObject source)
        {
            RsButton button = (RsButton)source;
            // A routed command's availability depends on where it is routed from, so a new target
            // requires a new query.
            button.UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="IsCancel"/> dependency property value has changed.
        /// </summary>
        /// <param name="source">
        /// The source object which the property belongs to.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnIsCancelChanged(
            DependencyObject source, bool oldValue, bool newValue)
        {
            RsButton button = (RsButton)source;
            if (newValue)
            {
                // This registers the button for the Escape key, so pressing Escape in its
                // access-key scope clicks it. The registration is removed when IsCancel is
                // cleared.
                AccessKeyManager.Register("\x001b", button);
            }
            else
            {
                AccessKeyManager.Unregister("\x001b", button);
            }
        }

        /// <summary>
        /// Called when the <see cref="IsDefault"/> dependency property value has changed.
        /// </summary>
        /// <param name="source">
        /// The source object which the property belongs to.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property.
        /// </param>
        private static void OnIsDefaultChanged(
            DependencyObject source, bool oldValue, bool newValue)
        {
            RsButton button = (RsButton)source;
            if (newValue)
            {
                // This registers the button for the Enter key, so pressing Enter in its access-key
                // scope clicks it. Every button with IsDefault set registers, so uniqueness per
                // window is not enforced here.
                AccessKeyManager.Register("\x000d", button);
                // PostProcessInput is a process-wide hook on InputManager.Current. Only default
                // buttons subscribe, so that focus changes anywhere can re-evaluate the highlight.
                // The handler is removed when IsDefault turns false or the button is unloaded,
                // and added again when a default button is loaded.
                if (button.IsLoaded)
                {
                    InputManager.Current.PostProcessInput += button.OnPostProcessInput;
                }
                // The highlight is evaluated at once against the current focus, rather than
                // waiting for the next focus change to arrive through the input hook.
                button.UpdateIsDefaulted(Keyboard.FocusedElement);
            }
            else
            {
                AccessKeyManager.Unregister("\x000d", button);
                InputManager.Current.PostProcessInput -= button.OnPostProcessInput;
                // Passing null always hides the highlight, because UpdateIsDefaulted returns early
                // on a null element.
                button.UpdateIsDefaulted(null);
            }
        }

        /// <summary>
        /// Calculates the visual state for this control.
        /// </summary>
        /// <returns>
        /// The visual state for this control.
        /// </returns>
        private VisualStates CalculateVisualState()
        {
            // The order sets the priority. Disabled wins over pressed, pressed wins over hover,
            // and Rest applies only when none of these hold. For example, a disabled button under
            // the mouse reports Disabled.
            if (!IsEnabled)
            {
                return VisualStates.Disabled;
            }
            else if (IsPressed)
            {
                return VisualStates.Pressed;
            }
            else if (IsMouseOver)
            {
                return VisualStates.MouseOver;
            }
            else
            {
                return VisualStates.Rest;
            }
        }

        /// <summary>
        /// Called when the <see cref="Primitives.RsButtonBase.Click"/> event is raised.
        /// </summary>
        protected override void OnClick()
        {
            // The Click event is raised before the command runs. Handlers therefore see the click
            // before any command side effects happen.
            _clickEvent.Raise(this, new ButtonClickEventArgs(this));
            ExecuteCommand();
        }

        /// <summary>
        /// Called when the <see cref="UIElement.IsEnabled"/> property has changed.
        /// </summary>
        protected sealed override void OnIsEnabledChanged()
        {
            UpdateVisualState();
            // Enabling or disabling changes the result of CanBeDefaulted, so a default button
            // re-checks its highlight against the current focus.
            if (IsDefault)
            {
                UpdateIsDefaulted(Keyboard.FocusedElement);
            }
        }

        /// <summary>
        /// Called when the <see cref="Primitives.RsButtonBase.IsMouseOver"/> property has
        /// changed.
        /// </summary>
        protected sealed override void OnIsMouseOverChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the <see cref="Primitives.RsButtonBase.IsPressed"/> property has
        /// changed.
        /// </summary>
        protected sealed override void OnIsPressedChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Checks whether the specified focused element could be defaulted or not.
        /// </summary>
        /// <param name="focused">
        /// The element that currently has the keyboard focus.
        /// </param>
        /// <returns>
        /// True if the focused elements can be defaulted; otherwise, false.
        /// </returns>
        private bool CanBeDefaulted(IInputElement focused)
        {
            bool acceptsReturn = false;
            if (focused is DependencyObject depObj)
            {
                // An element such as a multi-line text box that accepts Return keeps Enter for
                // itself. While it has focus, this button is therefore not shown as defaulted.
                acceptsReturn = (bool)depObj.GetValue(KeyboardNavigation.AcceptsReturnProperty);
            }

            // The button must still be IsDefault and enabled. A disabled default button never
            // shows the highlight.
            return IsDefault && IsEnabled && !acceptsReturn;
        }

        private void ExecuteCommand()
        {
            ICommand command = Command;
            // A null command makes a click raise only the Click event.
            if (command != null)
            {
                object parameter = CommandParameter;
                if (command is RoutedCommand routedCommand)
                {
                    // A routed command with no explicit target is routed from this button itself.
                    // CanExecute is checked again right before Execute, so a command that has just
                    // become unavailable is not run.
                    IInputElement target = CommandTarget ?? this;
                    if (routedCommand.CanExecute(parameter, target))
                    {
                        routedCommand.Execute(parameter, target);
                    }
                }
                else if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            // The CanExecuteChanged subscription moves from the old command to the new one through
            // the weak event manager. A long-lived command then does not keep this button alive,
            // and the old command stops updating it.
            if (oldCommand != null)
            {
                CanExecuteChangedEventManager.RemoveHandler(
                    oldCommand, new EventHandler<EventArgs>(OnCanExecuteChanged));
            }

            if (newCommand != null)
            {
                CanExecuteChangedEventManager.AddHandler(
                    newCommand, new EventHandler<EventArgs>(OnCanExecuteChanged));
            }

            // This is recomputed immediately, so CanExecute reflects the new command without
            // waiting for its next CanExecuteChanged.
            UpdateCanExecute();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsDefault)
            {
                InputManager.Current.PostProcessInput -= OnPostProcessInput;
                InputManager.Current.PostProcessInput += OnPostProcessInput;
                UpdateIsDefaulted(Keyboard.FocusedElement);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            InputManager.Current.PostProcessInput -= OnPostProcessInput;
        }

        private void OnPostProcessInput(object sender, ProcessInputEventArgs e)
        {
            // Only keyboard focus gained or lost events matter here. All other input passing
            // through the manager is ignored, to keep this per-input handler cheap.
            if (ContainsFocusEvent(e.StagingItem.Input))
            {
                UpdateIsDefaulted(Keyboard.FocusedElement);
            }
        }

        private void UpdateCanExecute()
        {
            // The parameter and target take part in the query. That is why changes to
            // CommandParameter or CommandTarget also call this method.
            CanExecute = InputExtensions.CanExecute(this, Command, CommandParameter, CommandTarget);
        }

        /// <summary>
        /// Updates the defaulted visual based around whether the specified element could be
        /// defaulted or not.
        /// </summary>
        /// <param name="focused">
        /// The element that currently has the keyboard focus.
        /// </param>
        private void UpdateIsDefaulted(IInputElement focused)
        {
            // With no keyboard focus, or when the focused element cannot let this button act as
            // default, the highlight is hidden and no scope lookup is made.
            if (focused == null || !CanBeDefaulted(focused))
            {
                _defaultedVisualizer.Hide();
                return;
            }

            bool isDefaulted = false;
            try
            {
                // Both focus scopes are found by raising an access-key event on each element, and
                // the highlight is shown only when they match. This way a default button in one
                // dialog or focus scope does not light up while the keyboard focus sits in
                // another.
                isDefaulted = GetFocusScope(this) == GetFocusScope(focused);
            }
            finally
            {
                _defaultedVisualizer.SetVisibility(isDefaulted, IsDefaultedVisualStyle);
            }
        }

        /// <summary>
        /// Updates the <see cref="VisualState"/> property.
        /// </summary>
        private void UpdateVisualState()
        {
            VisualState = CalculateVisualState();
        }
        #endregion Methods

        #region Nested Types

        /// <summary>
        /// Defines the different potential visual states this control can be in.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// The button is in its normal state, so neither the mouse is hovering over nor
            /// is the user clicking the button down.
            /// </summary>
            Rest,

            /// <summary>
            /// The mouse is hovering over the button but the button has not been clicked
            /// yet.
            /// </summary>
            MouseOver,

            /// <summary>
            /// The user has the mouse button down and they are hovering over the control so
            /// we need to show the button as selected.
            /// </summary>
            Pressed,

            /// <summary>
            /// The button is disabled. This is used as a custom disabled state because the
            /// WPF default is quite ugly.
            /// </summary>
            Disabled
        }
        #endregion Nested Types
    } // LORVIVIO.Editor.UI.Controls.RsButton {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
