namespace LORVIVIO.Editor.UI.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using LORVIVIO.Editor.UI.Data;
    using LORVIVIO.Editor.UI.Input;

    /// <summary>
    /// Represents a menu item that represents the source of a command that is hosted by a
    /// <see cref="RsMenuFlyout"/> instance.
    /// </summary>
    public class RsMenuFlyoutCommandItem : RsMenuFlyoutClickableIconItem
    {
        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;

        private static readonly DependencyProperty<RsMenuFlyoutCommandItem, ICommand> _command;
        private static readonly DependencyProperty<RsMenuFlyoutCommandItem, object> _commandParameter;
        private bool _canExecute;

        /// <summary>
        /// Initializes static members of the <see cref="RsMenuFlyoutCommandItem"/> class.
        /// </summary>
        static RsMenuFlyoutCommandItem()
        {
            // Command and CommandParameter default to null, so a new item starts with no command
            // and reports that it can run.
            DependencyPropertyInitialiseExtensions.Initialise<RsMenuFlyoutCommandItem, ICommand>(
                ref _command, "Command", null, OnCommandChanged);
            CommandProperty = _command.Property;

            DependencyPropertyInitialiseExtensions.Initialise<RsMenuFlyoutCommandItem, object>(
                ref _commandParameter, "CommandParameter", null, OnCommandParameterChanged);
            CommandParameterProperty = _commandParameter.Property;

            // Text and gesture text are coerced, so an explicit non-blank value always wins and
            // the command only fills in blanks.
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsMenuFlyoutCommandItem, string>(
                TextProperty, CoerceText);
            DependencyPropertyOverrideExtensions.OverrideMetadata<RsMenuFlyoutCommandItem, string>(
                KeyboardGestureTextProperty,
                CoerceKeyboardGestureText);

            // A change of parent flyout can change the root menu and so the command target, which
            // means the CanExecute state is worked out again.
            RsFlyoutBase.AddParentFlyoutChangedCallback<RsMenuFlyoutCommandItem>(OnParentFlyoutChanged);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsMenuFlyoutCommandItem"/> class.
        /// </summary>
        public RsMenuFlyoutCommandItem()
        {
            // Starts as true so that an item with no command is not disabled before the first
            // update.
            this._canExecute = true;
            this.DataContextChanged += this.OnDataContextChanged;
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> invoked when the menu item is used.
        /// </summary>
        public ICommand Command
        {
            get { return _command.GetValue(this); }
            set { _command.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the parameter that will be passed to the <see cref="ICommand"/>
        /// referenced by the <see cref="Command"/> property.
        /// </summary>
        public object CommandParameter
        {
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a flag that is true when this item is logically enabled; otherwise false.
        /// </summary>
        /// <remarks>
        /// This checks against if the command can be executed.
        /// </remarks>
        protected override bool IsEnabledCore
        {
            // A false base value always disables the item; the command can only narrow that
            // result, never widen it.
            get { return base.IsEnabledCore && this._canExecute; }
        }

        /// <summary>
        /// Coerces the keyboard gesture text based on the associated command keyboard gestures.
        /// </summary>
        private static string CoerceKeyboardGestureText(DependencyObject source, string baseValue)
        {
            return ((RsMenuFlyoutCommandItem)source).CoerceKeyboardGestureText(baseValue);
        }

        /// <summary>
        /// Coerces the header text based on the associated command.
        /// </summary>
        private static string CoerceText(DependencyObject source, string baseValue)
        {
            return ((RsMenuFlyoutCommandItem)source).CoerceText(baseValue);
        }

        /// <summary>
        /// Gets the gesture display text from the specified command.
        /// </summary>
        private static string GetGestureDisplayText(RoutedCommand command)
        {
            InputGestureCollection gestures = command.InputGestures;
            // Only the first KeyGesture is shown; mouse and other gestures are skipped, and null
            // comes back when there is no key gesture.
            if (gestures != null && gestures.Count > 0)
            {
                foreach (InputGesture gesture in gestures)
                {
                    KeyGesture keyGesture;
                    if ((keyGesture = gesture as KeyGesture) != null)
                    {
                        return GetGestureDisplayText(keyGesture);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the gesture display text from the specified key gesture.
        /// </summary>
        private static string GetGestureDisplayText(KeyGesture keyGesture)
        {
            // An explicit display string takes priority, and a blank one falls back to the
            // converter's text.
            if (!string.IsNullOrWhiteSpace(keyGesture.DisplayString))
            {
                return keyGesture.DisplayString;
            }

            return KeyGestureToStringConverter.Convert(keyGesture);
        }

        /// <summary>
        /// Called when the <see cref="Command"/> dependency property has been changed.
        /// </summary>
        private static void OnCommandChanged(
            DependencyObject source, ICommand oldValue, ICommand newValue)
        {
            ((RsMenuFlyoutCommandItem)source).OnCommandChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the <see cref="CommandParameter"/> dependency property has been
        /// changed.
        /// </summary>
        private static void OnCommandParameterChanged(DependencyObject source)
        {
            ((RsMenuFlyoutCommandItem)source).UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="RsFlyoutBase.ParentFlyout"/> has been changed on one of
        /// the instances of the type <see cref="RsMenuFlyoutCommandItem"/> class.
        /// </summary>
        private static void OnParentFlyoutChanged(
            DependencyObject source, RsFlyoutBase oldValue, RsFlyoutBase newValue)
        {
            ((RsMenuFlyoutCommandItem)source).UpdateCanExecute();
        }

        /// <summary>
        /// Coerces the keyboard gesture text based on the associated command keyboard gestures.
        /// </summary>
        private string CoerceKeyboardGestureText(string baseValue)
        {
            // A non-blank value set by the caller is returned unchanged; a blank value becomes the
            // routed command's gesture text, or null when there is none.
            if (string.IsNullOrWhiteSpace(baseValue))
            {
                RoutedCommand command;
                if ((command = this.Command as RoutedCommand) != null)
                {
                    return GetGestureDisplayText(command);
                }

                return null;
            }

            return baseValue;
        }

        /// <summary>
        /// Gets the <see cref="IconTemplate"/> to use for this item.
        /// </summary>
        protected override IconTemplate GetIconTemplate()
        {
            IconTemplate iconTemplate = null;
            // A selector is only used when there is a DataContext; otherwise, or with no selector,
            // the command's own icon is used if it supplies one.
            if (this.IconSelector != null && this.DataContext != null)
            {
                iconTemplate = this.IconSelector.SelectTemplate(this.DataContext, this);
            }
            else
            {
                ICommandWithIcon commandWithIcon;
                if ((commandWithIcon = this.Command as ICommandWithIcon) != null)
                {
                    iconTemplate = commandWithIcon.IconTemplate;
                }
            }

            return iconTemplate;
        }

        /// <summary>
        /// Coerces the header text based on the associated command.
        /// </summary>
        private string CoerceText(string baseValue)
        {
            // For a blank value the order is the RoutedUICommand text, then the ICommandWithText
            // text, then the RoutedCommand name; any other command leaves the blank value as it
            // is.
            if (string.IsNullOrWhiteSpace(baseValue))
            {
                RoutedUICommand uiCommand;
                if ((uiCommand = this.Command as RoutedUICommand) != null &&
                    !string.IsNullOrWhiteSpace(uiCommand.Text))
                {
                    return uiCommand.Text;
                }

                ICommandWithText textCommand;
                if ((textCommand = this.Command as ICommandWithText) != null &&
                    !string.IsNullOrWhiteSpace(textCommand.Text))
                {
                    return textCommand.Text;
                }

                RoutedCommand command;
                if ((command = this.Command as RoutedCommand) != null)
                {
                    return command.Name;
                }
            }

            return baseValue;
        }

        /// <summary>
        /// Executes the attached command.
        /// </summary>
        private void ExecuteCommand(IInputElement target)
        {
            ICommand command = this.Command;
            if (command != null)
            {
                object parameter = this.CommandParameter;
                RoutedCommand routed;
                if ((routed = command as RoutedCommand) != null)
                {
                    // Routed commands need a target to route from; when none is given the item
                    // itself is used.
                    if (routed.CanExecute(parameter, target ?? this))
                    {
                        routed.Execute(parameter, target ?? this);
                    }
                }
                else if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        /// <summary>
        /// Called when the command's on CanExecuteChanged event is raised.
        /// </summary>
        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        /// <summary>
        /// Called when the menu item needs to execute its linked command.
        /// </summary>
        protected override void OnClick()
        {
            // The root menu's CommandTarget lets commands route from where the menu was opened;
            // without one, the item itself is used.
            IInputElement target = this.GetRootMenu()?.CommandTarget ?? this;
            this.ExecuteCommand(target);
        }

        /// <summary>
        /// Called when the command has been changed.
        /// </summary>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
            {
                // The weak event manager keeps a long-lived command from holding this item alive,
                // and detaching from the old command stops stale updates from reaching it.
                CanExecuteChangedEventManager.RemoveHandler(oldCommand, this.OnCanExecuteChanged);
            }

            if (newCommand != null)
            {
                CanExecuteChangedEventManager.AddHandler(newCommand, this.OnCanExecuteChanged);
            }

            // Text, gesture text and icon are all derived from the command, so each is coerced
            // again whenever the command changes.
            this.CoerceValue(TextProperty);
            this.CoerceValue(KeyboardGestureTextProperty);
            // The icon depends on DataContext when a selector is set.
            this.CoerceValue(IconProperty);
            this.UpdateCanExecute();
        }

        /// <summary>
        /// Called when the data context has been changed on this command.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The icon is coerced again because the selector's choice depends on the DataContext.
            this.CoerceValue(IconProperty);
        }

        /// <summary>
        /// Called when the command execution needs to be updated.
        /// </summary>
        private void UpdateCanExecute()
        {
            IInputElement target = this.GetRootMenu()?.CommandTarget;
            bool canExec = this.CanExecute(this.Command, this.CommandParameter, target);
            // IsEnabled is only coerced again when the result actually changes, which keeps
            // CanExecuteChanged bursts cheap.
            if (canExec != this._canExecute)
            {
                this._canExecute = canExec;
                this.CoerceValue(IsEnabledProperty);
            }
        }
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutCommandItem {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
