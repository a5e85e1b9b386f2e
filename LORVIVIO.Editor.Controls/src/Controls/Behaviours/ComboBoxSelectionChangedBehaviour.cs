using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LORVIVIO.Editor.Controls.Behaviours
{
    /// <summary>
    /// Represents the behaviour that forwards any selection changed events on the
    /// <see cref="System.Windows.Controls.ComboBox"/> class to a command.
    /// </summary>
    public class ComboBoxSelectionChangedBehaviour
    {
        #region Fields
        /// <summary>
        /// Defines the CommandParameter attached property.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty;

        /// <summary>
        /// Defines the Command attached property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes static members of the <see cref="ComboBoxSelectionChangedBehaviour"/> class.
        /// </summary>
        static ComboBoxSelectionChangedBehaviour()
        {
            // Both properties are registered here, before any static accessor can run. This
            // ensures the readonly fields are set before first use.
            Type owner = typeof(ComboBoxSelectionChangedBehaviour);
            CommandParameterProperty = DependencyProperty.RegisterAttached(
                "CommandParameter",
                typeof(object),
                owner,
                new PropertyMetadata(null));

            // OnCommandChanged is the only place handlers are wired. A control that never receives
            // a non-null Command never forwards selection changes.
            CommandProperty = DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                owner,
                new PropertyMetadata(null, OnCommandChanged));
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ComboBoxSelectionChangedBehaviour"/> class.
        /// </summary>
        protected ComboBoxSelectionChangedBehaviour()
        {
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets a routed event object that can be used as the event to have a handler attached to.
        /// </summary>
        private static RoutedEvent RoutedEvent
        {
            // SelectionChanged is a bubbling event defined on Selector. A handler on the element
            // also receives it from any Selector nested inside that element.
            get { return Selector.SelectionChangedEvent; }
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
        /// handlers on the dependency objects that allows the new selection event to executes the
        /// command.
        /// </summary>
        /// <param name="d">
        /// The object which fired the event.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the change.
        /// </param>
        private static void OnCommandChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Any Control is accepted, not just ComboBox. A Control that contains no Selector
            // never raises the event.
            Control element = d as Control;
            if (element != null)
            {
                // Only the null to non-null transition adds the handler. Replacing one command
                // with another keeps the single existing handler, which reads the new command at
                // event time.
                if (e.NewValue != null && e.OldValue == null)
                {
                    element.AddHandler(RoutedEvent, new RoutedEventHandler(OnSelectionChangedEvent));
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    // A fresh delegate to the same static method compares equal, so this removes
                    // the handler added earlier.
                    element.RemoveHandler(RoutedEvent, new RoutedEventHandler(OnSelectionChangedEvent));
                }
            }
        }
        #endregion // Attached Property Accessors

        #region Event Handlers
        /// <summary>
        /// Called when the selection on the attached control changes. This
        /// executes the current command on the view model if possible.
        /// </summary>
        /// <param name="sender">
        /// The object that called the event; used to look up the mapping that sends the
        /// command to the view model.
        /// </param>
        /// <param name="e">
        /// The event arguments describing the event.
        /// </param>
        private static void OnSelectionChangedEvent(object sender, RoutedEventArgs e)
        {
            Control element = sender as Control;
            // If the sender is not a Control, the null-conditional yields a null command and the
            // method returns. Later uses of element only run when it is non-null.
            ICommand command = (ICommand)element?.GetValue(CommandProperty);
            if (command == null)
            {
                return;
            }

            // Only the attached CommandParameter is passed. The added and removed items from the
            // event arguments are not forwarded to the command.
            object parameter = element.GetValue(CommandParameterProperty);
            // When CanExecute is false, the selection change still happens on the control; only
            // the command is skipped.
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
        #endregion // Event Handlers
    }
}
