using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LORVIVIO.Editor.UI.Data;
using LORVIVIO.Editor.UI.Input;

namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Represents a mini epoc style button with hypertext-style attributes for navigating between views.
    /// </summary>
    public partial class RsHyperlinkButton : System.Windows.Controls.Control
    {
        #region Enumerations
        /// <summary>
        /// Enumeration to specify the different visual states.
        /// </summary>
        public enum VisualStates
        {
            /// <summary>
            /// The control is not the focus of mouse or keyboard.
            /// </summary>
            Rest,

            /// <summary>
            /// The mouse is directly over the control.
            /// </summary>
            MouseOver,

            /// <summary>
            /// The control is pressed via the mouse or via the keyboard.
            /// </summary>
            Pressed,

            /// <summary>
            /// The control has been disabled.
            /// </summary>
            Disabled,
        } // VisualStates
        #endregion // Enumerations

        #region Fields
        /// <summary>
        /// The private field used for the <see cref="CanExecute"/> property.
        /// </summary>
        private bool _canExecute;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsHyperlinkButton"/> class.
        /// </summary>
        public RsHyperlinkButton()
        {
            // CanExecute starts true, so the button is enabled before any command is attached.
            this._canExecute = true;
            // The IsMouseOver value-change hook is attached on Loaded and detached on Unloaded.
            // While the button is out of the tree, the value-change handler store does not keep it
            // alive.
            this.Unloaded += this.OnUnloaded;
            this.Loaded += this.OnLoaded;
        }
        #endregion // Constructors

        #region Protected Properties
        /// <summary>
        /// Gets or sets a value indicating whether this instance can be clicked.
        /// </summary>
        /// <remarks>
        /// The reason I don't use the built in <see cref="ICommand.CanExecute"/> mechanism
        /// is because it controls the build in <see cref="System.Windows.UIElement.IsEnabled"/>
        /// dependency property. The fact that the hyperlink button can still fire a click even if
        /// it is not enabled.
        /// </remarks>
        protected bool CanExecute
        {
            get { return _canExecute; }
            set
            {
                // IsEnabled is re-coerced only when the value actually changes. IsEnabledCore then
                // combines the base value with CanExecute.
                if (value != _canExecute)
                {
                    _canExecute = value;
                    this.CoerceValue(System.Windows.UIElement.IsEnabledProperty);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user interface (UI) object is enabled.
        /// </summary>
        protected override bool IsEnabledCore
        {
            // The button is disabled when either the normal inherited IsEnabled is false or the
            // command cannot execute.
            get { return base.IsEnabledCore && this.CanExecute; }
        }
        #endregion // Protected Properties

        #region Private Properties
        /// <summary>
        /// Set while the space bar is holding the button pressed, so that mouse capture loss and
        /// mouse moves do not change the pressed state.
        /// </summary>
        private bool IsSpaceKeyDown { get; set; }
        #endregion // Private Properties

        #region Overrides
        /// <summary>
        /// Invoked when an unhandled System.Windows.Input.Keyboard.AccessKey attached event
        /// reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The System.Windows.Input.AccessKeyEventArgs that contains the event data.</param>
        protected override void OnAccessKey(AccessKeyEventArgs e)
        {
            // When several elements share the access key, the base behaviour cycles focus between
            // them instead of clicking.
            if (e.IsMultiple)
            {
                base.OnAccessKey(e);
            }
            else
            {
                this.OnClick();
            }
        }

        /// <summary>
        /// Invoked when an unhandled System.Windows.Input.Keyboard.KeyDown attached event
        /// reaches an element in its route that is derived from this class
        /// </summary>
        /// <param name="e">The System.Windows.Input.KeyEventArgs that contains the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Space)
            {
                // Space presses the button only on the button itself, when no mouse capture is
                // already active and Alt is not held without Ctrl. The click happens later, in
                // OnKeyUp.
                if (ShouldActivateOnSpaceBarPressed() &&
                    !this.IsMouseCaptured &&
                    e.OriginalSource == this)
                {
                    this.IsSpaceKeyDown = true;
                    this.SetIsPressed(true);
                    // Mouse capture is taken so that a mouse release elsewhere still reaches this
                    // button while space holds it.
                    this.CaptureMouse();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return && ShouldClickOnReturnPressed())
            {
                if (e.OriginalSource == this)
                {
                    // Return clicks at once, with no press phase. The state is cleared first so a
                    // space press in progress does not also click.
                    this.ResetButtonState();
                    this.OnClick();
                    e.Handled = true;
                }
            }
            else if (this.IsSpaceKeyDown)
            {
                // Any other key pressed while space is held cancels the press without clicking.
                this.ResetButtonState();
            }
        }

        /// <summary>
        /// Invoked when an unhandled System.Windows.Input.Keyboard.KeyUp attached event
        /// reaches an element in its route that is derived from this class
        /// </summary>
        /// <param name="e">The System.Windows.Input.KeyEventArgs that contains the event data.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Space)
            {
                if (this.IsSpaceKeyDown && ShouldClickOnSpaceBarReleased())
                {
                    this.IsSpaceKeyDown = false;
                    // If the left mouse button is also down, the click is left to the mouse. Only
                    // the pressed state is recalculated from the pointer position.
                    if (this.GetMouseLeftButtonReleased())
                    {
                        // The pressed state is read before the capture is released, because
                        // releasing it can clear IsPressed through OnLostMouseCapture.
                        bool oldValue = IsPressed;
                        if (this.IsMouseCaptured)
                        {
                            this.ReleaseMouseCapture();
                        }

                        // No click if the press was cancelled before the space bar was released.
                        if (oldValue)
                        {
                            this.OnClick();
                        }
                    }
                    else if (this.IsMouseCaptured)
                    {
                        this.UpdateIsPressedBasedOnLocation();
                    }

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Called when the control loses focus.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Focus leaving the button itself cancels any press, so a later key up or mouse up
            // does not click.
            if (e.OriginalSource == this)
            {
                this.ResetButtonState();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:LostMouseCapture"/> event using the
        /// event data that is provided.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (e.OriginalSource == this)
            {
                // While space holds the press, losing capture does not unpress the button.
                if (!this.IsSpaceKeyDown)
                {
                    // Keyboard focus is given up when the button sits in a nested focus scope,
                    // such as a menu or toolbar.
                    if (this.IsKeyboardFocused && !this.IsInMainFocusScope())
                    {
                        Keyboard.Focus(null);
                    }

                    this.SetIsPressed(false);
                }
            }
        }

        /// <summary>
        /// Called before the <see cref="E:UIElement.MouseLeftButtonDown"/> event occurs.
        /// </summary>
        /// <param name="e">The event data for the
        /// <see cref="E:UIElement.MouseLeftButtonDown"/> event.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The event is marked handled and the button takes focus before capture, so key
            // presses that follow go to this button.
            e.Handled = true;
            this.Focus();
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.CaptureMouse();
                if (this.IsMouseCaptured)
                {
                    // This repeats the outer check and is always true here, so the release branch
                    // below never runs.
                    if (e.ButtonState == MouseButtonState.Pressed)
                    {
                        if (!IsPressed)
                        {
                            SetIsPressed(true);
                        }
                    }
                    else
                    {
                        this.ReleaseMouseCapture();
                    }
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Called before the <see cref="E:UIElement.MouseLeftButtonUp"/> event occurs.
        /// </summary>
        /// <param name="e">The event data for the <see cref="E:UIElement.MouseLeftButtonUp"/> event.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
            // A click needs the button to be pressed by the mouse, not by the space bar. The state
            // is read before the capture is released, since releasing clears IsPressed.
            bool oldValue = !this.IsSpaceKeyDown && this.IsPressed;
            if (this.IsMouseCaptured && !this.IsSpaceKeyDown)
            {
                this.ReleaseMouseCapture();
            }

            if (oldValue)
            {
                this.OnClick();
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Called before the <see cref="E:UIElement.MouseMove"/> event occurs.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The pressed state follows the pointer only during a mouse-driven press with the left
            // button down. For example, dragging off the button unpresses it, and releasing there
            // gives no click.
            if (this.ShouldHandleMouseMove())
            {
                this.UpdateIsPressedBasedOnLocation();
                e.Handled = true;
            }
        }
        #endregion // Overrides

        #region Methods

        /// <summary>
        /// Occurs when any command on the system gets an access keyboard question.
        /// </summary>
        /// <param name="sender">The object where the handler is attached.</param>
        /// <param name="e">The event data for the <see cref="E:AccessKeyPressed"/> event.</param>
        private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            // Handled events and those that already have a scope or target are left alone.
            if (!e.Handled && (null == e.Scope) && (null == e.Target))
            {
                e.Target = sender as System.Windows.UIElement;
            }
        }

        /// <summary>
        /// Responsible for doing any work after the command dependency property has changed.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        /// <param name="oldValue">The old value for the property.</param>
        /// <param name="newValue">The new value for the property.</param>
        private static void OnCommandChanged(DependencyObject source, ICommand oldValue, ICommand newValue)
        {
            ((RsHyperlinkButton)source).OnCommandChanged(oldValue, newValue);
        }

        /// <summary>
        /// Responsible for doing any work after the command parameter dependency property
        /// has changed.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        private static void OnCommandParameterChanged(DependencyObject source)
        {
            ((RsHyperlinkButton)source).UpdateCanExecute();
        }

        /// <summary>
        /// Responsible for doing any work after the command target dependency property
        /// has changed.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        private static void OnCommandTargetChanged(DependencyObject source)
        {
            ((RsHyperlinkButton)source).UpdateCanExecute();
        }

        /// <summary>
        /// Responsible for doing any work after the is enabled dependency property has
        /// changed.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        private static void OnIsEnabledChanged(DependencyObject source)
        {
            ((RsHyperlinkButton)source).OnIsEnabledChanged();
        }

        /// <summary>
        /// Responsible for doing any work after the is pressed dependency property has
        /// changed.
        /// </summary>
        /// <param name="source">The object that the property exists on.</param>
        /// <param name="oldValue">The old value for the property.</param>
        /// <param name="newValue">The new value for the property.</param>
        private static void OnIsPressedChanged(DependencyObject source, bool oldValue, bool newValue)
        {
            ((RsHyperlinkButton)source).OnIsPressedChanged();
        }

        /// <summary>
        /// Gets a value indicating whether this instance should activate when the space bar
        /// is pressed.
        /// </summary>
        /// <returns>
        /// True unless alt without control is held down; otherwise, false.
        /// </returns>
        private static bool ShouldActivateOnSpaceBarPressed()
        {
            ModifierKeys onlyAlt = ModifierKeys.Alt;
            ModifierKeys modifiers = onlyAlt | ModifierKeys.Control;
            // Only Alt and Ctrl are checked. Alt alone gives false, while Alt with Ctrl, or
            // neither, gives true. Shift is ignored.
            return (Keyboard.Modifiers & modifiers) != onlyAlt;
        }

        /// <summary>
        /// Gets a value indicating whether this instance should click when the space bar
        /// is released.
        /// </summary>
        /// <returns>
        /// True unless alt without control is held down; otherwise, false.
        /// </returns>
        private static bool ShouldClickOnSpaceBarReleased()
        {
            ModifierKeys onlyAlt = ModifierKeys.Alt;
            ModifierKeys modifiers = onlyAlt | ModifierKeys.Control;
            return (Keyboard.Modifiers & modifiers) != onlyAlt;
        }

        /// <summary>
        /// Responsible for changing the visual state of the control from the current
        /// state to the internal visual state.
        /// </summary>
        private void ChangeVisualState()
        {
            this.VisualState = this.GetVisualState();
        }

        /// <summary>
        /// Responsible for opening the <see cref="NavigateUri"/> target through the shell
        /// when it has been set.
        /// </summary>
        private void DoNavigation()
        {
            Uri navigateUri = this.NavigateUri;
            if (navigateUri != null)
            {
                try
                {
                    // The URI string is passed to the shell, so the program registered for its
                    // scheme opens it.
                    Process.Start(navigateUri.ToString());
                }
                catch (Exception)
                {
                    // Any failure to start the program is reported in a dialog and not rethrown,
                    // so the click event and the command still run.
                    RsMessageDialog.Show(
                        String.Format(
                        "An error occurred while navigating to the URI {0}",
                        navigateUri));
                }
            }
        }

        /// <summary>
        /// Executes the command that is associated with this hyperlink button.
        /// </summary>
        private void ExecuteCommand()
        {
            ICommand command = this.Command;
            if (null != command)
            {
                // Get the command parameter and the command target. If the command
                // target hasn't been set then just use this object.
                object commandParameter = this.CommandParameter;
                // The command target is used only for routed commands, and it falls back to this
                // button.
                System.Windows.IInputElement commandTarget = this.CommandTarget ?? this;

                // Finally invoke the command if it can be done
                RoutedCommand routedCommand = command as RoutedCommand;
                if (null != routedCommand)
                {
                    // CanExecute is checked again right before execution even though IsEnabled
                    // already reflects it, because a click can also come from an access key.
                    if (routedCommand.CanExecute(commandParameter, commandTarget))
                    {
                        routedCommand.Execute(commandParameter, commandTarget);
                    }
                }
                else if (command.CanExecute(commandParameter))
                {
                    command.Execute(commandParameter);
                }
            }
        }

        /// <summary>
        /// Determines whether the left mouse button has been released.
        /// </summary>
        /// <returns>True if the mouse button has been released; otherwise, false.</returns>
        private bool GetMouseLeftButtonReleased()
        {
            // Reads the mouse device directly, since the key up event carries no mouse state.
            return
                System.Windows.Input.InputManager.Current.PrimaryMouseDevice.LeftButton ==
                MouseButtonState.Released;
        }

        /// <summary>
        /// Gets the visual state for the control depending on its current state.
        /// </summary>
        /// <returns>
        /// The visual state associated with the control.
        /// </returns>
        private VisualStates GetVisualState()
        {
            // The checks run in priority order: Disabled first, then Pressed, MouseOver and Rest.
            if (!this.IsEnabled)
            {
                return VisualStates.Disabled;
            }
            else if (this.IsPressed)
            {
                return VisualStates.Pressed;
            }
            else if (this.IsMouseOver)
            {
                return VisualStates.MouseOver;
            }
            else
            {
                return VisualStates.Rest;
            }
        }

        /// <summary>
        /// Determines whether the specified point is in bounds.
        /// </summary>
        /// <param name="p">The point.</param>
        /// <returns>True if the specified point is in bounds, false otherwise.</returns>
        private bool IsInBounds(Point p)
        {
            // The edges count as inside. Points are in this control's own coordinates, from 0 to
            // ActualWidth and 0 to ActualHeight.
            return
                p.X >= 0 &&
                p.X <= this.ActualWidth &&
                p.Y >= 0 &&
                p.Y <= this.ActualHeight;
        }

        /// <summary>
        /// Checks to see if we are in the main focus scope
        /// </summary>
        /// <returns>
        /// True if we are in the main focus, false otherwise
        /// </returns>
        private bool IsInMainFocusScope()
        {
            // A focus scope with no visual parent is the window-level scope. No scope at all also
            // counts as the main scope.
            if (FocusManager.GetFocusScope(this) is Visual visual)
            {
                return TreeNavigation.GetVisualParent(visual) == null;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Called when the status of whether the command can execute changes.
        /// </summary>
        /// <param name="sender">The sender of the command status changed event.</param>
        /// <param name="e">The event arguments for the command status changed event.</param>
        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            this.UpdateCanExecute();
        }

        /// <summary>
        /// Responsible for doing anything we need to do before invoking the command.
        /// </summary>
        private void OnClick()
        {
            // Click order is navigation, then the Click event, then the command. A failed
            // navigation does not stop the other two.
            this.DoNavigation();
            _clickEvent.Raise(this, new HyperlinkButtonClickEventArgs(this));
            this.ExecuteCommand();
        }

        /// <summary>
        /// Called when the value of the Command property changes.
        /// </summary>
        /// <param name="oldCommand">The old value of the Command property.</param>
        /// <param name="newCommand">The new value of the Command property.</param>
        private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if (null != oldCommand)
            {
                // The weak event manager is used so the command does not keep this button alive.
                CanExecuteChangedEventManager.RemoveHandler(oldCommand, this.OnCanExecuteChanged);
            }

            if (null != newCommand)
            {
                CanExecuteChangedEventManager.AddHandler(newCommand, this.OnCanExecuteChanged);
            }

            // The button's enabled state is refreshed, including when the command is cleared to
            // null.
            this.UpdateCanExecute();
        }

        /// <summary>
        /// Called when the <see cref="System.Windows.UIElement.IsEnabled"/> property changes.
        /// </summary>
        private void OnIsEnabledChanged()
        {
            this.ChangeVisualState();
        }

        /// <summary>
        /// Raises the <see cref="E:IsMouseOverChanged"/> event.
        /// </summary>
        private void OnIsMouseOverChanged()
        {
            this.ChangeVisualState();
        }

        /// <summary>
        /// Responsible for doing any work after the is mouse over dependency property is
        /// changed.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnIsMouseOverChanged(object sender, EventArgs e)
        {
            this.OnIsMouseOverChanged();
        }

        /// <summary>
        /// Raises the <see cref="E:IsPressedChanged"/> event.
        /// </summary>
        private void OnIsPressedChanged()
        {
            this.ChangeVisualState();
        }

        /// <summary>
        /// Invoked when the Loaded event of the control is raised. Connects the internal value
        /// changed handler to the is mouse over property.
        /// </summary>
        /// <param name="sender">The sender of the loaded event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // IsMouseOver has no callback of its own here, so a value-change hook drives the
            // visual state update.
            RsHyperlinkButton.IsMouseOverProperty.AddValueChanged(this, this.OnIsMouseOverChanged);
        }

        /// <summary>
        /// Invoked when the unloaded event of the control is raised. Disconnects the internal
        /// value changed handler from the is mouse over property.
        /// </summary>
        /// <param name="sender">The sender of the unloaded event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            RsHyperlinkButton.IsMouseOverProperty.RemoveValueChanged(this, this.OnIsMouseOverChanged);
        }

        /// <summary>
        /// Responsible for resetting the state of the button so that no states, for example pressed,
        /// are active.
        /// </summary>
        private void ResetButtonState()
        {
            this.IsSpaceKeyDown = false;
            this.SetIsPressed(false);
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Responsible for setting the <see cref="IsPressed"/> state.
        /// </summary>
        /// <param name="pressed">
        /// True if the <see cref="IsPressed"/> state should be changed to true; otherwise,
        /// if it should be false.
        /// </param>
        private void SetIsPressed(bool pressed)
        {
            if (pressed)
            {
                // The shared boxed true is reused. Unpressing clears the local value so the
                // default, false, applies.
                _isPressed.SetValue(this, BooleanBoxes.True);
            }
            else
            {
                _isPressed.ClearValue(this);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the button should invoked when the enter key
        /// is pressed.
        /// </summary>
        /// <returns>
        /// True if the button should be invoked; otherwise, false.
        /// </returns>
        private bool ShouldClickOnReturnPressed()
        {
            // This follows the AcceptsReturn override in the static constructor, which defaults to
            // true.
            return (bool)this.GetValue(KeyboardNavigation.AcceptsReturnProperty);
        }

        /// <summary>
        /// Determines whether [should handle mouse move].
        /// </summary>
        /// <returns>
        /// True if [should handle mouse move]; otherwise, false.
        /// </returns>
        private bool ShouldHandleMouseMove()
        {
            bool isLeftButtonDown =
                Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed;
            return this.IsMouseCaptured && isLeftButtonDown && !this.IsSpaceKeyDown;
        }

        /// <summary>
        /// Updates the CanExecute property by executing the element bound routed-command's CanExecute method.
        /// </summary>
        private void UpdateCanExecute()
        {
            // Reruns whenever the command, its parameter, its target or the command's
            // CanExecuteChanged changes.
            this.CanExecute =
                InputExtensions.CanExecute(this, this.Command, this.CommandParameter, this.CommandTarget);
        }

        /// <summary>
        /// Updates the is pressed property based on the location of the mouse.
        /// </summary>
        private void UpdateIsPressedBasedOnLocation()
        {
            // The pointer position is taken in this control's coordinates, which IsInBounds
            // expects.
            Point pos = Mouse.PrimaryDevice.GetPosition(this);
            if (this.IsInBounds(pos))
            {
                if (!this.IsPressed)
                {
                    this.SetIsPressed(true);
                }
            }
            else if (this.IsPressed)
            {
                this.SetIsPressed(false);
            }
        }
        #endregion // Methods
    } // LORVIVIO.Editor.UI.Controls.HyperlinkButton {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
