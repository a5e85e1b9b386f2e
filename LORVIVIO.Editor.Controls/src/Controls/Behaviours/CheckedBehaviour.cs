using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls.Behaviours
{
    /// <summary>
    /// Represents the behaviour that executes a command with its attached command parameter
    /// when the mouse button is released over the attached control.
    /// </summary>
    public class CheckedBehaviour
    {
        #region Dependency Properties
        /// <summary>
        /// Defines the CommandParameter attached property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(CheckedBehaviour), new PropertyMetadata(null));

        /// <summary>
        /// Defines the Command attached property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
            "Command",
            typeof(ICommand),
            typeof(CheckedBehaviour),
            new PropertyMetadata(null, OnCommandChanged));
        #endregion // Dependency Properties

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="CheckedBehaviour"/> class.
        /// </summary>
        static CheckedBehaviour()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckedBehaviour"/> class.
        /// </summary>
        protected CheckedBehaviour()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a routed event object that can be used as the event to have a handler attached to.
        /// </summary>
        private static RoutedEvent RoutedEvent
        {
            // PreviewMouseUp tunnels from the window down, so this handler runs before the
            // control's own mouse-up handling. It fires for any mouse button, not only the left
            // one.
            get { return UIElement.PreviewMouseUpEvent; }
        }
        #endregion // Properties

        #region Attached Property Accessors
        /// <summary>
        /// Gets the command to use for the attached button.
        /// </summary>
        /// <param name="element">
        /// The dependency object to get the command from.
        /// </param>
        /// <returns>
        /// The command to use for the attached button.
        /// </returns>
        public static ICommand GetCommand(DependencyObject element)
        {
            // The cast is valid because the property is registered with type ICommand.
            return (ICommand)element.GetValue(CommandProperty);
        }

        /// <summary>
        /// Gets the parameter to pass the command.
        /// </summary>
        /// <param name="element">
        /// The dependency object to get the parameter from.
        /// </param>
        /// <returns>
        /// The parameter to pass the command.
        /// </returns>
        public static object GetCommandParameter(DependencyObject element)
        {
            return element.GetValue(CommandParameterProperty);
        }

        /// <summary>
        /// Sets the command to use for the attached button.
        /// </summary>
        /// <param name="element">
        /// The dependency object to set the command value too.
        /// </param>
        /// <param name="value">
        /// The value to set for the attached property
        /// <see cref="CommandProperty"/>.
        /// </param>
        public static void SetCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Sets the parameter to pass the command.
        /// </summary>
        /// <param name="element">
        /// The dependency object to set the command parameter value to.
        /// </param>
        /// <param name="value">
        /// The value to set for the attached property
        /// <see cref="CommandParameterProperty"/>.
        /// </param>
        public static void SetCommandParameter(DependencyObject element, object value)
        {
            element.SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Called when the <see cref="CommandProperty"/> attached property changes value. This has
        /// been registered as a dependency property callback. This adds and removes mapping for the
        /// handlers on the dependency objects that allows the mouse up event to execute the command.
        /// </summary>
        /// <param name="d">
        /// The object which fired the event.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the change.
        /// </param>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only Control instances get the handler. On any other element the value is stored but
            // nothing ever runs.
            Control element = d as Control;
            if (element != null)
            {
                // Handlers are attached only on the null to non-null transition. Swapping one
                // command for another leaves the existing handler in place, so each control has at
                // most one.
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.AddHandler(RoutedEvent, new RoutedEventHandler(OnCheckedEvent));
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    // A new delegate still removes the handler added earlier, because delegates to
                    // the same static method compare equal.
                    element.RemoveHandler(RoutedEvent, new RoutedEventHandler(OnCheckedEvent));
                }
            }
        }
        #endregion // Attached Property Accessors

        #region Event Handlers
        /// <summary>
        /// Called when the mouse button is released over the attached control. This
        /// executes the current command using the attached command parameter if possible.
        /// </summary>
        /// <param name="sender">
        /// The object that called the event; used to look up the mapping that sends the
        /// command to the view model.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the event.
        /// </param>
        private static void OnCheckedEvent(object sender, RoutedEventArgs e)
        {
            Control element = sender as Control;
            // The command is read when the event fires, not when it was attached, so replacing the
            // command takes effect without rewiring.
            ICommand command = (ICommand)element.GetValue(CommandProperty);
            if (command == null)
            {
                return;
            }

            // The parameter is also read at event time, so binding updates to it are picked up.
            // When it is unset, null is passed.
            object parameter = element.GetValue(CommandParameterProperty);
            // If CanExecute returns false, the release does nothing; it does not stop the control
            // from handling the click.
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
        #endregion // Event Handlers
    }
}
