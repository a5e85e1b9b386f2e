using System;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.UI.Controls;
using LORVIVIO.Editor.UI.Controls.Primitives;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Represents a base class for all buttons within the view group.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Icon")]
    public abstract class RsViewGroupItemButton : RsClickableElement
    {
        #region Fields
        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;

        /// <summary>
        /// Identifies the <see cref="CornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty;

        /// <summary>
        /// Identifies the <see cref="Icon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IconProperty;

        /// <summary>
        /// Identifies the <see cref="IsActive"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty;

        /// <summary>
        /// Identifies the <see cref="IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;

        /// <summary>
        /// Identifies the <see cref="VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty;

        /// <summary>
        /// The private field used for the <see cref="VisualState"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupItemButton, VisualStates> _visualState;

        /// <summary>
        /// The private field used for the <see cref="Command"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupItemButton, ICommand> _command;

        /// <summary>
        /// The private field used for the <see cref="CommandParameter"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupItemButton, Object> _commandParameter;

        /// <summary>
        /// The private field used for the <see cref="CornerRadius"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupItemButton, CornerRadius> _cornerRadius;

        /// <summary>
        /// The private field used for the <see cref="Icon"/> property.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupItemButton, RsIconElement> _icon;

        /// <summary>
        /// The private field used for the <see cref="IsActive"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupItemButton, bool> _isActive;

        /// <summary>
        /// The private field used for the <see cref="IsSelected"/> dependency property.
        /// </summary>
        private static readonly DependencyProperty<RsViewGroupItemButton, bool> _isSelected;

        /// <summary>
        /// The name of the icon placeholder part.
        /// </summary>
        private const String IconPlacementPartName = "PART_IconPlacement";

        /// <summary>
        /// The icon that will be shown within the button.
        /// </summary>
        private RsIconTemplatePlacement _iconPlacement;
        #endregion

        #region Static Constructor
        /// <summary>
        /// Initializes static members of the <see cref="RsViewGroupItemButton"/> class.
        /// </summary>
        static RsViewGroupItemButton()
        {
            // Each private wrapper is initialised before its public identifier is copied from it,
            // so the order of each pair must stay as it is. Command and CommandParameter changes
            // refresh CanExecute, while IsActive and IsSelected changes recompute the visual
            // state.
            DependencyPropertyInitialiseExtensions.Initialise<RsViewGroupItemButton, ICommand>(
                ref _command, "Command", null, new PropertyChangedDelegate<ICommand>(OnCommandChanged));
            CommandProperty = _command.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsViewGroupItemButton, Object>(
                ref _commandParameter, "CommandParameter", null, new PropertyChangedDelegate(OnCommandParameterChanged));
            CommandParameterProperty = _commandParameter.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsViewGroupItemButton, CornerRadius>(
                ref _cornerRadius, "CornerRadius");
            CornerRadiusProperty = _cornerRadius.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsViewGroupItemButton, RsIconElement>(
                ref _icon, "Icon", new PropertyChangedDelegate<RsIconElement>(OnIconChanged));
            IconProperty = _icon.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsViewGroupItemButton, bool>(
                ref _isActive, "IsActive", new PropertyChangedDelegate(OnIsActiveChanged));
            IsActiveProperty = _isActive.Property;
            DependencyPropertyInitialiseExtensions.Initialise<RsViewGroupItemButton, bool>(
                ref _isSelected, "IsSelected", new PropertyChangedDelegate(OnIsSelectedChanged));
            IsSelectedProperty = _isSelected.Property;
            // VisualState is read-only and starts at Rest. Only UpdateVisualState changes it,
            // through the private setter.
            DependencyPropertyInitialiseExtensions.Initialise<RsViewGroupItemButton, VisualStates>(
                ref _visualState, "VisualState", VisualStates.Rest, PropertyOptions.ReadOnly);
            VisualStateProperty = _visualState.Property;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the command property.
        /// </summary>
        public ICommand Command
        {
            get { return _command.GetValue(this); }
            set { _command.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the command parameter property.
        /// </summary>
        public Object CommandParameter
        {
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return _cornerRadius.GetValue(this); }
            set { _cornerRadius.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the icon that will be shown within the button.
        /// </summary>
        public RsIconElement Icon
        {
            get { return _icon.GetValue(this); }
            set { _icon.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a bool indicating whether the button is marked as active or not.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive.GetValue(this); }
            set { _isActive.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a bool indicating whether the button is marked as selected or not.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected.GetValue(this); }
            set { _isSelected.SetValue(this, value); }
        }

        /// <summary>
        /// Gets the visual state for the button.
        /// </summary>
        public VisualStates VisualState
        {
            get { return _visualState.GetValue(this); }
            private set { _visualState.SetValue(this, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or
        /// internal processes (such as a rebuilding layout pass) call System.Windows.Controls.Control.ApplyTemplate().
        /// In simplest terms, this means the method is called just before a UI element
        /// displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The old placement part is given a null icon before the template is reapplied.
            // Without this, one icon element could stay held by the discarded template while also
            // being placed in the new one.
            if (_iconPlacement != null)
            {
                _iconPlacement.Icon = null;
            }

            base.OnApplyTemplate();
            RsIconTemplatePlacement iconPlacement;
            // The icon part is optional. If the template has no part of this name, or the part is
            // the wrong type, the previous placement field is kept and no icon is shown.
            if ((iconPlacement = this.GetTemplateChild(IconPlacementPartName) as RsIconTemplatePlacement) != null)
            {
                _iconPlacement = iconPlacement;
                // This pushes the icon set before the template existed. Later changes reach the
                // placement through OnIconChanged.
                iconPlacement.Icon = this.Icon;
            }
        }

        /// <summary>
        /// Called when the UIElement is being clicked.
        /// Execute the actual command.
        /// </summary>
        protected override void OnClick()
        {
            ExecuteCommand();
        }

        /// <summary>
        /// Called when the <see cref="RsClickableElement.IsEnabled"/> property is changed.
        /// </summary>
        protected sealed override void OnIsEnabledChanged()
        {
            // All interaction changes funnel into the same state computation, so the order of the
            // checks in GetVisualState decides which look wins.
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the <see cref="RsClickableElement.IsMouseOver"/>,
        /// <see cref="RsClickableElement.IsMouseCaptureWithin"/> or
        /// <see cref="RsClickableElement.HasMouseFocus"/> properties are changed.
        /// </summary>
        protected sealed override void OnIsMouseOverChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the <see cref="RsClickableElement.IsPressed"/> is changed.
        /// </summary>
        protected sealed override void OnIsPressedChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="CommandProperty"/> is changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object that the method is invoked for.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property after it was changed.
        /// </param>
        private static void OnCommandChanged(DependencyObject source, ICommand oldValue, ICommand newValue)
        {
            (source as RsViewGroupItemButton).OnCommandChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the value of the <see cref="CommandParameterProperty"/> is changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object that the method is invoked for.
        /// </param>
        private static void OnCommandParameterChanged(DependencyObject source)
        {
            (source as RsViewGroupItemButton).UpdateCanExecute();
        }

        /// <summary>
        /// Called when the value of the <see cref="IconProperty"/> is changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object that the method is invoked for.
        /// </param>
        /// <param name="oldValue">
        /// The old value of the property before it was changed.
        /// </param>
        /// <param name="newValue">
        /// The new value of the property after it was changed.
        /// </param>
        private static void OnIconChanged(DependencyObject source, RsIconElement oldValue, RsIconElement newValue)
        {
            (source as RsViewGroupItemButton).OnIconChanged();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsActiveProperty"/> is changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object that the method is invoked for.
        /// </param>
        private static void OnIsActiveChanged(DependencyObject source)
        {
            (source as RsViewGroupItemButton).OnIsActiveChanged();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsSelectedProperty"/> is changed.
        /// </summary>
        /// <param name="source">
        /// The dependency object that the method is invoked for.
        /// </param>
        private static void OnIsSelectedChanged(DependencyObject source)
        {
            (source as RsViewGroupItemButton).OnIsSelectedChanged();
        }

        /// <summary>
        /// Executes the command object that is attached to this button with the parameter
        /// provided using the correct parameter value (for routed commands).
        /// </summary>
        private void ExecuteCommand()
        {
            // A button with no command does nothing when clicked.
            ICommand command = Command;
            if (command == null)
            {
                return;
            }

            Object commandParam = CommandParameter;
            RoutedCommand routedCommand = command as RoutedCommand;
            // Routed commands are checked and run with this button as the target, so command
            // bindings are found from the button's place in the tree. Plain ICommand instances
            // ignore the target.
            if (routedCommand != null)
            {
                IInputElement element = this;
                if (routedCommand.CanExecute(commandParam, element))
                {
                    routedCommand.Execute(commandParam, element);
                }
            }
            else
            {
                if (command.CanExecute(commandParam))
                {
                    command.Execute(commandParam);
                }
            }
        }

        /// <summary>
        /// Gets the visual state the button should be put in giving the current conditions.
        /// </summary>
        /// <returns>
        /// One of the <see cref="VisualStates"/> values that specifies which visual state the
        /// button should be in given the current conditions.
        /// </returns>
        private VisualStates GetVisualState()
        {
            // Disabled overrides everything. After that, pressed beats hover and hover beats rest.
            // Within each level, active beats selected. For example, a pressed button that is both
            // active and selected gives ActivePressed.
            if (!this.IsEnabled)
            {
                return VisualStates.Disabled;
            }

            if (IsPressed)
            {
                return IsActive ? VisualStates.ActivePressed :
                    IsSelected ? VisualStates.SelectedPressed :
                    VisualStates.Pressed;
            }

            if (this.IsMouseOver)
            {
                return IsActive ? VisualStates.ActiveHover :
                    IsSelected ? VisualStates.SelectedHover :
                    VisualStates.Hover;
            }

            return IsActive ? VisualStates.Active :
                IsSelected ? VisualStates.Selected :
                VisualStates.Rest;
        }

        /// <summary>
        /// Called when the <see cref="ICommand.CanExecuteChanged"/> event gets fired.
        /// </summary>
        /// <param name="sender">
        /// The sender that fired the event.
        /// </param>
        /// <param name="e">
        /// Not used.
        /// </param>
        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            UpdateCanExecute();
        }

        /// <summary>
        /// Called when the value of the <see cref="Command"/> property had changed.
        /// Used to attach a new event to listen to "can execute" updates.
        /// </summary>
        /// <param name="oldCommand">
        /// The old command that was being attached to this element.
        /// </param>
        /// <param name="newCommand">
        /// The new command that is being attached to this element.
        /// </param>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            // CanExecuteChangedEventManager holds the handler weakly, so a long-lived command does
            // not keep this button alive. The old handler must still be removed so stale commands
            // stop updating CanExecute.
            if (oldCommand != null)
            {
                CanExecuteChangedEventManager.RemoveHandler(oldCommand, OnCanExecuteChanged);
            }

            if (newCommand != null)
            {
                CanExecuteChangedEventManager.AddHandler(newCommand, OnCanExecuteChanged);
            }

            // CanExecute is recomputed straight away, because a new or null command changes
            // whether the button can run without any event being raised.
            UpdateCanExecute();
        }

        /// <summary>
        /// When the icon changes update the icon animation object with the new
        /// icon if it is valid.
        /// </summary>
        private void OnIconChanged()
        {
            if (_iconPlacement != null)
            {
                _iconPlacement.Icon = Icon;
            }
        }

        /// <summary>
        /// Called when the value of the <see cref="IsActive"/> has changed.
        /// </summary>
        private void OnIsActiveChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Called when the value of the <see cref="IsSelected"/> has changed.
        /// </summary>
        private void OnIsSelectedChanged()
        {
            UpdateVisualState();
        }

        /// <summary>
        /// Updates the <see cref="RsClickableElement.CanExecute"/> property to a state that
        /// is reflects whether or not the command for this button can be executed.
        /// </summary>
        private void UpdateCanExecute()
        {
            // A null Command is passed through to InputExtensions.CanExecute, which decides the
            // result for that case.
            CanExecute = InputExtensions.CanExecute(this, Command, CommandParameter, this);
        }

        /// <summary>
        /// Updates the <see cref="VisualState"/> property to a state that is correctly
        /// marked the current state of the visual element.
        /// </summary>
        private void UpdateVisualState()
        {
            VisualState = GetVisualState();
        }
        #endregion

        #region Classes
        /// <summary>
        /// Defines the different visual states this type can be in.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// Defines the default state for the button where it is not being hovered
            /// or clicked.
            /// </summary>
            Rest,

            /// <summary>
            /// Defines the visual state where the button is being hovered.
            /// </summary>
            Hover,

            /// <summary>
            /// Defines the visual state where the button is pressed.
            /// </summary>
            Pressed,

            /// <summary>
            /// Defines the visual state where the button is selected.
            /// </summary>
            Selected,

            /// <summary>
            /// Defines the visual state where the button is being hovered and selected.
            /// </summary>
            SelectedHover,

            /// <summary>
            /// Defines the visual state where the button is pressed and selected.
            /// </summary>
            SelectedPressed,

            /// <summary>
            /// Defines the visual state where the item is active.
            /// </summary>
            Active,

            /// <summary>
            /// Defines the visual state where the button is being hovered, and active.
            /// </summary>
            ActiveHover,

            /// <summary>
            /// Defines the visual state where the button is pressed and active.
            /// </summary>
            ActivePressed,

            /// <summary>
            /// Defines the visual state where the button is disabled.
            /// </summary>
            Disabled
        }
        #endregion
    } // LORVIVIO.Editor.UI.Docking.Controls.Primitives.RsViewGroupItemButton {Class}
} // LORVIVIO.Editor.UI.Docking.Controls.Primitives {Namespace}
