using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a <see cref="RsMenuFlyoutItem" /> that can be checked by the user.
    /// </summary>
    public class RsMenuFlyoutCheckableItem : RsMenuFlyoutClickableItem
    {
        #region Fields
        /// <summary>
        /// The backing field for the <see cref="CheckedEvent"/> event.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent;

        /// <summary>
        /// The backing field for the <see cref="UncheckedEvent"/> event.
        /// </summary>
        public static readonly RoutedEvent UncheckedEvent;

        /// <summary>
        /// The backing field for the <see cref="CommandParameterProperty"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// The backing field for the <see cref="CommandProperty"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;

        /// <summary>
        /// The backing field for the <see cref="IsCheckedProperty"/> dependency
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty;

        /// <summary>
        /// The backing field for the <see cref="TickGlyphBrushProperty"/>
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty TickGlyphBrushProperty;

        /// <summary>
        /// A private static value holding the definition of the <see cref="CheckedEvent" />
        /// routed event.
        /// </summary>
        private static readonly RoutedEvent<RsMenuFlyoutCheckableItem> _checkedEvent;

        /// <summary>
        /// A private static value holding the definition of the
        /// <see cref="UncheckedEvent" /> routed event.
        /// </summary>
        private static readonly RoutedEvent<RsMenuFlyoutCheckableItem> _uncheckedEvent;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="Command" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutCheckableItem, ICommand>
            _command;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="CommandParameter" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutCheckableItem, Object>
            _commandParameter;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="IsChecked" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutCheckableItem, Boolean>
            _isChecked;

        /// <summary>
        /// Defines the dependency property of the
        /// <see cref="TickGlyphBrush" /> property.
        /// </summary>
        private static readonly DependencyProperty<RsMenuFlyoutCheckableItem, Brush>
            _tickGlyphBrush;

        /// <summary>
        /// A private value indicating whether the command associated with this item can be
        /// executed.
        /// </summary>
        private bool _canExecute;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes static members of the <see cref="RsMenuFlyoutCheckableItem"/>
        /// class.
        /// </summary>
        static RsMenuFlyoutCheckableItem()
        {
            // The command is registered before the text and gesture coercions are overridden, but
            // its change handler re-coerces both, so they are refreshed whenever a command is
            // assigned.
            _command.Initialise<RsMenuFlyoutCheckableItem, ICommand>("Command", null, new PropertyChangedDelegate<ICommand>(OnCommandChanged));
            RsMenuFlyoutCheckableItem.CommandProperty = _command.Property;
            _commandParameter.Initialise<RsMenuFlyoutCheckableItem, Object>("CommandParameter", null, new PropertyChangedDelegate(OnCommandParameterChanged));
            RsMenuFlyoutCheckableItem.CommandParameterProperty = _commandParameter.Property;
            // IsChecked binds two-way by default so a toggle made by clicking flows back to the
            // bound source without extra binding setup.
            _isChecked.Initialise<RsMenuFlyoutCheckableItem, Boolean>("IsChecked", false, new PropertyChangedDelegate<Boolean>(OnIsCheckedChanged), PropertyOptions.BindsTwoWayByDefault);
            RsMenuFlyoutCheckableItem.IsCheckedProperty = _isChecked.Property;
            _checkedEvent.InitialiseBubbleEvent<RsMenuFlyoutCheckableItem>("Checked");
            RsMenuFlyoutCheckableItem.CheckedEvent = _checkedEvent.Event;
            _uncheckedEvent.InitialiseBubbleEvent<RsMenuFlyoutCheckableItem>("Unchecked");
            RsMenuFlyoutCheckableItem.UncheckedEvent = _uncheckedEvent.Event;
            _tickGlyphBrush.Initialise<RsMenuFlyoutCheckableItem, Brush>("TickGlyphBrush");
            RsMenuFlyoutCheckableItem.TickGlyphBrushProperty = _tickGlyphBrush.Property;
            // A checkable item keeps its menu open after a click by default, so several options
            // can be toggled in one visit; a style or instance can still set it back to true.
            RsMenuFlyoutClickableItem.CloseMenuOnClickProperty.OverrideDefault<RsMenuFlyoutCheckableItem, Boolean>(false);
            // Gesture text and item text are coerced here so an empty value falls back to what the
            // command supplies, without replacing a value the user set.
            RsMenuFlyoutClickableItem.KeyboardGestureTextProperty.OverrideMetadata<RsMenuFlyoutCheckableItem, String>(new PropertyCoerceDelegate<String>(CoerceKeyboardGestureText));
            RsMenuFlyoutClickableItem.TextProperty.OverrideMetadata<RsMenuFlyoutCheckableItem, String>(new PropertyCoerceDelegate<String>(CoerceText));
            FrameworkElement.DefaultStyleKeyProperty.OverrideDefaultValue<RsMenuFlyoutCheckableItem>();
            // The command target comes from the root menu, so moving the item to another flyout
            // can change whether the command can run; availability is rechecked then.
            RsFlyoutBase.AddParentFlyoutChangedCallback<RsMenuFlyoutCheckableItem>(new PropertyChangedDelegate<RsFlyoutBase>(OnParentFlyoutChanged));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsMenuFlyoutCheckableItem" /> class.
        /// </summary>
        public RsMenuFlyoutCheckableItem()
        {
            // Starts as executable so an item with no command, or one not yet evaluated, is not
            // disabled by IsEnabledCore.
            _canExecute = true;
        }
        #endregion
        #region Events
        /// <summary>
        /// Occurs when the item has been checked by the user.
        /// </summary>
        public event UIEventHandler<RsMenuFlyoutCheckableItem> Checked
        {
            add { _checkedEvent.Add(this, value); }
            remove { _checkedEvent.Remove(this, value); }
        }

        /// <summary>
        /// Occurs when the item has been unchecked by the user.
        /// </summary>
        public event UIEventHandler<RsMenuFlyoutCheckableItem> Unchecked
        {
            add { _uncheckedEvent.Add(this, value); }
            remove { _uncheckedEvent.Remove(this, value); }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the command associated with this menu item.
        /// </summary>
        public ICommand Command
        {
            get { return _command.GetValue(this); }
            set { _command.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the parameter that will be passed to the command when it is
        /// executed.
        /// </summary>
        public Object CommandParameter
        {
            get { return _commandParameter.GetValue(this); }
            set { _commandParameter.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the item is checked or not.
        /// </summary>
        public Boolean IsChecked
        {
            get { return _isChecked.GetValue(this); }
            set { _isChecked.SetValue(this, value); }
        }

        /// <summary>
        /// Gets or sets the brush that is used inside of the tick glyph placement that
        /// is on this menu item.
        /// </summary>
        public Brush TickGlyphBrush
        {
            get { return _tickGlyphBrush.GetValue(this); }
            set { _tickGlyphBrush.SetValue(this, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this item is enabled.
        /// </summary>
        protected override bool IsEnabledCore
        {
            // Disabled when the command reports it cannot run, even if the element itself is
            // enabled; changes to _canExecute only take effect after IsEnabled is coerced again.
            get { return base.IsEnabledCore && _canExecute; }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Coerces the <see cref="RsMenuFlyoutClickableItem.KeyboardGestureTextProperty" />
        /// dependency property.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <returns>
        /// The coerced value for the dependency property.
        /// </returns>
        private static string CoerceKeyboardGestureText(DependencyObject source, String baseValue)
        {
            return ((RsMenuFlyoutCheckableItem)source).CoerceKeyboardGestureText(baseValue);
        }

        /// <summary>
        /// Coerces the <see cref="RsMenuFlyoutClickableItem.TextProperty" /> dependency
        /// property.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <returns>
        /// The coerced value for the dependency property.
        /// </returns>
        private static string CoerceText(DependencyObject source, String baseValue)
        {
            return ((RsMenuFlyoutCheckableItem)source).CoerceText(baseValue);
        }

        /// <summary>
        /// Gets the gesture display text that is associated with the specified routed
        /// command.
        /// </summary>
        /// <param name="command">
        /// The command to search for the gesture display text on.
        /// </param>
        /// <returns>
        /// The gesture display text that is assoicated with the specified command.
        /// </returns>
        private static String GetGestureDisplayText(RoutedCommand command)
        {
            // Only the first KeyGesture is shown; mouse gestures and any later key gestures are
            // skipped, and null is returned when none exists.
            InputGestureCollection inputGestures = command.InputGestures;
            if (inputGestures != null && inputGestures.Count > 0)
            {
                foreach (object gesture in inputGestures)
                {
                    KeyGesture keyGesture = gesture as KeyGesture;
                    if (keyGesture != null)
                    {
                        return GetGestureDisplayText(keyGesture);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the display text that is associated with the specified key gesture.
        /// </summary>
        /// <param name="keyGesture">
        /// The key gesture for returning the display text.
        /// </param>
        /// <returns>
        /// The display text that is assoicated with the specified key gesture.
        /// </returns>
        private static String GetGestureDisplayText(KeyGesture keyGesture)
        {
            // A gesture without its own display string is formatted from its key and modifiers
            // instead.
            if (String.IsNullOrWhiteSpace(keyGesture.DisplayString))
            {
                return KeyGestureToStringConverter.Convert(keyGesture);
            }
            else
            {
                return keyGesture.DisplayString;
            }
        }

        /// <summary>
        /// Called when the <see cref="RsMenuFlyoutCheckableItem.Command" />
        /// dependency properties value is changed.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        private static void OnCommandChanged(
            DependencyObject source,
            ICommand oldValue,
            ICommand newValue)
        {
            ((RsMenuFlyoutCheckableItem)source).OnCommandChanged(oldValue, newValue);
        }

        /// <summary>
        /// Called when the <see cref="RsMenuFlyoutCheckableItem.CommandParameter" />
        /// dependency properties value is changed.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        private static void OnCommandParameterChanged(DependencyObject source)
        {
            ((RsMenuFlyoutCheckableItem)source).UpdateCanExecute();
        }

        /// <summary>
        /// Called when an items parent flyout has changed.
        /// </summary>
        /// <param name="source">
        /// The source flyout that had there parent flyout changed.
        /// </param>
        /// <param name="oldValue">
        /// The old parent flyout value.
        /// </param>
        /// <param name="newValue">
        /// The new parent flyout value.
        /// </param>
        private static void OnParentFlyoutChanged(
            DependencyObject source,
            RsFlyoutBase oldValue,
            RsFlyoutBase newValue)
        {
            ((RsMenuFlyoutCheckableItem)source).UpdateCanExecute();
        }

        /// <summary>
        /// Coerces the <see cref="RsMenuFlyoutClickableItem.KeyboardGestureTextProperty" />
        /// dependency property.
        /// </summary>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <returns>
        /// The coerced value for the dependency property.
        /// </returns>
        private string CoerceKeyboardGestureText(String baseValue)
        {
            // Only an empty or whitespace value is replaced; any explicit gesture text wins over
            // the command's gestures.
            if (string.IsNullOrWhiteSpace(baseValue))
            {
                RoutedCommand command = Command as RoutedCommand;
                if (command != null)
                {
                    return GetGestureDisplayText(command);
                }
                // Commands that are not routed commands carry no gestures, so the text stays
                // empty.
                return null;
            }
            else
            {
                return baseValue;
            }
        }

        /// <summary>
        /// Coerces the <see cref="RsMenuFlyoutClickableItem.TextProperty" /> dependency
        /// property.
        /// </summary>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <returns>
        /// The coerced value for the dependency property.
        /// </returns>
        private string CoerceText(String baseValue)
        {
            // Fallback order for empty text: the UI command's text, then the text of an
            // ICommandWithText, then the routed command's name; the first non-blank one is used.
            if (String.IsNullOrWhiteSpace(baseValue))
            {
                RoutedUICommand uiCommand = this.Command as RoutedUICommand;
                if (uiCommand != null && !String.IsNullOrWhiteSpace(uiCommand.Text))
                {
                    return uiCommand.Text;
                }

                ICommandWithText textCommand = this.Command as ICommandWithText;
                if (textCommand != null && !String.IsNullOrWhiteSpace(textCommand.Text))
                {
                    return textCommand.Text;
                }

                RoutedCommand command = this.Command as RoutedCommand;
                if (command != null)
                {
                    return command.Name;
                }
            }
            // Reached both when the base value is set and when no command offers text, so an empty
            // base value can come back unchanged.
            return baseValue;
        }

        /// <summary>
        /// Invokes the <see cref="RsMenuFlyoutCheckableItem.Command" />.
        /// </summary>
        /// <param name="target">
        /// The target for the command.
        /// </param>
        private void ExecuteCommand(IInputElement target)
        {
            ICommand command = this.Command;
            if (command != null)
            {
                Object parameter = this.CommandParameter;
                RoutedCommand routedCommand = command as RoutedCommand;
                if (routedCommand != null)
                {
                    // Routed commands need a target to find their bindings; without a root menu
                    // target the item itself is used as the starting point.
                    if (routedCommand.CanExecute(parameter, target ?? this))
                    {
                        routedCommand.Execute(parameter, target ?? this);
                    }
                }
                else if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            }
        }

        /// <summary>
        /// Called when the current command signals that it can execute or not.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            this.UpdateCanExecute();
        }

        /// <summary>
        /// Called when the item has been clicked using the mouse, keyboard or through an
        /// access key.
        /// </summary>
        protected override void OnClick()
        {
            // The check state is flipped before the command runs, so the command sees the new
            // IsChecked value and Checked or Unchecked has already been raised.
            this.IsChecked = !this.IsChecked;

            IRootMenu rootMenu = this.GetRootMenu();
            IInputElement target = rootMenu?.CommandTarget ?? this;
            this.ExecuteCommand(target);
        }

        /// <summary>
        /// Called when the dependency property <see cref="Command" /> changes.
        /// </summary>
        /// <param name="oldCommand">
        /// The old command value.
        /// </param>
        /// <param name="newCommand">
        /// The new command value.
        /// </param>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            //Unhook the old command
            if (oldCommand != null)
            {
                // The weak event manager is used so the command does not keep this item alive; the
                // old command must be unhooked or its changes would keep updating this item.
                CanExecuteChangedEventManager.RemoveHandler(
                    oldCommand,
                    OnCanExecuteChanged);
            }

            //Hook up the new command
            if (newCommand != null)
            {
                CanExecuteChangedEventManager.AddHandler(
                    newCommand,
                    OnCanExecuteChanged);
            }

            // Text and gesture text can come from the command, so both are coerced again after it
            // changes, then availability is rechecked.
            this.CoerceValue(TextProperty);
            this.CoerceValue(KeyboardGestureTextProperty);
            this.UpdateCanExecute();
        }

        /// <summary>
        /// Updates the can execute value for this item of whether the command that is
        /// associate with this item can be executed.
        /// </summary>
        private void UpdateCanExecute()
        {
            IRootMenu rootMenu = this.GetRootMenu();
            // Target may be null here, unlike at execution, where the item itself is substituted.
            IInputElement target = rootMenu?.CommandTarget;
            bool canExecute = this.CanExecute(this.Command, this.CommandParameter, target);
            // IsEnabled is coerced again only when availability actually changes, which avoids
            // needless enabled-state updates.
            if (canExecute != _canExecute)
            {
                _canExecute = canExecute;
                this.CoerceValue(UIElement.IsEnabledProperty);
            }
        }

        /// <summary>
        /// Called when the dependency property <see cref="IsChecked" /> changes.
        /// </summary>
        /// <param name="source">
        /// The source object for the event.
        /// </param>
        /// <param name="oldValue">
        /// The old dependency property value.
        /// </param>
        /// <param name="newValue">
        /// The new dependency property value.
        /// </param>
        private static void OnIsCheckedChanged(
            DependencyObject source,
            Boolean oldValue,
            Boolean newValue)
        {
            // Fires on any change of IsChecked, including one made in code or through a binding,
            // not only one made by the user.
            if (newValue)
            {
                _checkedEvent.Raise(
                    (RsMenuFlyoutCheckableItem)source,
                    new UIRoutedEventArgs(CheckedEvent, source));
            }
            else
            {
                _uncheckedEvent.Raise(
                    (RsMenuFlyoutCheckableItem)source,
                    new UIRoutedEventArgs(UncheckedEvent, source));
            }
        }
        #endregion
    } // LORVIVIO.Editor.UI.Controls.RsMenuFlyoutCheckableItem {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
