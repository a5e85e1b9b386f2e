using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Contains helper functions for commanding.
    /// </summary>
    public static class InputExtensions
    {
        /// <summary>
        /// Adds a command binding to the UI element.
        /// </summary>
        /// <param name="element">
        /// The element to add the binding to.
        /// </param>
        /// <param name="command">
        /// The command to execute.
        /// </param>
        /// <param name="executed">
        /// The method to execute when the command runs.
        /// </param>
        public static void AddBinding(
            this UIElement element, RoutedCommand command, ExecutedRoutedEventHandler executed)
        {
            // Each call adds a further binding; calling twice for the same command leaves two
            // bindings on the element.
            element.CommandBindings.Add(new CommandBinding(command, executed));
        }

        /// <summary>
        /// Adds a command binding to the UI element.
        /// </summary>
        /// <param name="element">
        /// The element to add the binding to.
        /// </param>
        /// <param name="gestures">
        /// The gestures that can perform the command.
        /// </param>
        /// <param name="executed">
        /// The method to execute when the command runs.
        /// </param>
        public static void AddBinding(this UIElement element, InputGesture[] gestures,
            ExecutedRoutedEventHandler executed)
        {
            // Every call creates a new command, so equal gestures from two calls give two
            // independent commands; the gestures live on the command itself, which lets WPF route
            // a matching key press within the element to this binding.
            RoutedCommand command = CreateCommand(gestures);
            AddBinding(element, command, executed);
        }

        /// <summary>
        /// Checks to see whether the specified command can be executed on the specified UI
        /// element.
        /// </summary>
        /// <param name="element">
        /// The element to perform the check on.
        /// </param>
        /// <param name="command">
        /// The command to check.
        /// </param>
        /// <param name="parameter">
        /// The parameter associated with the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise false.
        /// </returns>
        public static bool CanExecute(this UIElement element, ICommand command, object parameter)
        {
            // A missing command counts as executable, so items without a command stay enabled.
            if (command == null)
            {
                return true;
            }

            if (command is RoutedCommand routedCommand)
            {
                // A routed command is checked against the element, so the query routes from there
                // rather than from the keyboard focus.
                return routedCommand.CanExecute(parameter, element);
            }

            // A plain command ignores the element entirely.
            return command.CanExecute(parameter);
        }

        /// <summary>
        /// Checks to see whether the specified command can be executed on the specified UI
        /// element.
        /// </summary>
        /// <param name="element">
        /// The element to perform the check on.
        /// </param>
        /// <param name="command">
        /// The command to check.
        /// </param>
        /// <param name="parameter">
        /// The parameter associated with the command.
        /// </param>
        /// <param name="target">
        /// The target of the command.
        /// </param>
        /// <returns>
        /// True if the command can be executed; otherwise false.
        /// </returns>
        public static bool CanExecute(
            this UIElement element, ICommand command, object parameter, IInputElement target)
        {
            if (command == null)
            {
                return true;
            }

            if (command is RoutedCommand routedCommand)
            {
                // A null target falls back to the element.
                return routedCommand.CanExecute(parameter, target ?? element);
            }

            return command.CanExecute(parameter);
        }

        /// <summary>
        /// Copies the command bindings from one element to another.
        /// </summary>
        /// <param name="targetElement">
        /// The element to copy the command bindings to.
        /// </param>
        /// <param name="sourceElement">
        /// The element to copy the command bindings from.
        /// </param>
        public static void CopyBindingsFrom(this UIElement targetElement, UIElement sourceElement)
        {
            // The same CommandBinding instances are added, so handlers on them serve both
            // elements; bindings added to the source afterwards are not copied.
            foreach (CommandBinding binding in sourceElement.CommandBindings)
            {
                targetElement.CommandBindings.Add(binding);
            }
        }

        /// <summary>
        /// Executes the specified command on the specified object. This command will check to
        /// see if the command can be executed against the specified element.
        /// </summary>
        /// <param name="element">
        /// The UI element to execute the command against.
        /// </param>
        /// <param name="command">
        /// The command to execute.
        /// </param>
        /// <param name="parameter">
        /// The parameter associated with the command.
        /// </param>
        public static void ExecuteCommand(this UIElement element, ICommand command, object parameter)
        {
            ExecuteCommand(element, command, parameter, null);
        }

        /// <summary>
        /// Executes the specified command on the specified object. This command will check to
        /// see if the command can be executed against the specified element.
        /// </summary>
        /// <param name="element">
        /// The UI element to execute the command against.
        /// </param>
        /// <param name="command">
        /// The command to execute.
        /// </param>
        /// <param name="parameter">
        /// The parameter associated with the command.
        /// </param>
        /// <param name="target">
        /// The target of the command.
        /// </param>
        public static void ExecuteCommand(
            this UIElement element, ICommand command, object parameter, IInputElement target)
        {
            // A null command has nothing to run and is ignored, in line with CanExecute treating
            // it as allowed.
            if (command == null)
            {
                return;
            }

            if (command is RoutedCommand routedCommand)
            {
                // Execute runs only after CanExecute passes; a refused command does nothing and
                // reports nothing back.
                if (routedCommand.CanExecute(parameter, target ?? element))
                {
                    routedCommand.Execute(parameter, target ?? element);
                }
            }
            else if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Creates a routed command using the specified gestures.
        /// </summary>
        /// <param name="gestures">
        /// The gestures the created command will use.
        /// </param>
        /// <returns>
        /// The new routed command.
        /// </returns>
        private static RoutedCommand CreateCommand(InputGesture[] gestures)
        {
            // The name and owner type are the same for every command created here, so they cannot
            // tell these commands apart.
            InputGestureCollection collection = new InputGestureCollection(gestures);
            return new RoutedCommand("Extension", typeof(InputExtensions), collection);
        }
    }
}
