/*
 * Parameterless counterpart of the generic binding. It connects a command's CanExecute and
 * Executed routed events to delegates that take CanExecuteCommandData or ExecuteCommandData.
 * Before executing, it honours a definition's one-shot IgnoreNextExecution flag and flips a
 * ToggleButtonCommand when the event has no parameter. Routing flags are copied from the event
 * into the data object and back out after the delegate returns or throws. Exceptions from the
 * delegates are wrapped in CanExecuteCommandException or ExecuteCommandException.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a command binding that specific handler and can execute the command.
    /// </summary>
    internal sealed class SolvitraCommandBinding : CommandBinding
    {
        #region Fields
        /// <summary>
        /// The handler that determines whether the command can be executed.
        /// </summary>
        private CanExecuteCommandDelegate _canExecuteHandler;

        /// <summary>
        /// The handler that executes the command.
        /// </summary>
        private ExecuteCommandDelegate _executeHandler;

        /// <summary>
        /// Set only by the four-argument constructor. When true, the execute delegate runs on a
        /// pool thread and an OperationCanceledException is absorbed.
        /// </summary>
        private bool _isAsync;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="SolvitraCommandBinding"/> class.
        /// </summary>
        internal SolvitraCommandBinding(
            ICommand command,
            ExecuteCommandDelegate executeHandler,
            CanExecuteCommandDelegate canExecuteHandler)
            : base(command)
        {
            // Each delegate is subscribed only if it was supplied, so a binding built without one
            // adds no handler to that event.
            if (executeHandler != null)
            {
                _executeHandler = executeHandler;
                base.Executed += this.WrapExecution;
            }

            if (canExecuteHandler != null)
            {
                _canExecuteHandler = canExecuteHandler;
                base.CanExecute += this.WrapCanExecute;
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SolvitraCommandBinding"/> class.
        /// </summary>
        internal SolvitraCommandBinding(
            ICommand command,
            ExecuteCommandDelegate executeHandler,
            CanExecuteCommandDelegate canExecuteHandler,
            bool isAsync)
            : base(command)
        {
            // This flag is the only difference from the three-argument constructor, which leaves
            // the flag false.
            _isAsync = isAsync;
            if (executeHandler != null)
            {
                _executeHandler = executeHandler;
                base.Executed += this.WrapExecution;
            }

            if (canExecuteHandler != null)
            {
                _canExecuteHandler = canExecuteHandler;
                base.CanExecute += this.WrapCanExecute;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles wrapping the can execute handler with the argument resolvers.
        /// </summary>
        private void WrapCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_canExecuteHandler == null)
            {
                return;
            }

            // There is no parameter resolution here: the event's Parameter is not given to the
            // delegate.
            CanExecuteCommandData args = new CanExecuteCommandData(e.Command);
            args.ContinueRouting = e.ContinueRouting;
            args.Handled = e.Handled;
            args.OriginalSource = e.OriginalSource;
            args.Sender = sender as UIElement;
            args.Source = e.Source;

            try
            {
                e.CanExecute = _canExecuteHandler(args);
            }
            catch (Exception ex)
            {
                // A throwing predicate reports the command as unavailable before the wrapped
                // exception propagates.
                e.CanExecute = false;

                RoutedCommand routedCommand = e.Command as RoutedCommand;
                if (routedCommand == null || _executeHandler.Method == null)
                {
                    throw new CanExecuteCommandException(ex);
                }
                else
                {
                    string message =
                        LORVIVIO.Editor.Resources.ErrorStringTable.GetString(
                            "CustomExecuteExceptionMessage",
                            new object[2] { (e.Command as RoutedCommand).Name, _executeHandler.Method.Name });
                    throw new CanExecuteCommandException(message, ex);
                }
            }
            finally
            {
                // Written back even on failure, so any routing change the delegate made before it
                // threw is kept.
                e.ContinueRouting = args.ContinueRouting;
                e.Handled = args.Handled;
            }
        }

        /// <summary>
        /// Handles executing the handler on the command bindings command with use of the argument
        /// resolvers.
        /// </summary>
        private async void WrapExecution(object sender, ExecutedRoutedEventArgs e)
        {
            if (_executeHandler == null)
                return;

            // IgnoreNextExecution suppresses exactly one execution. The flag is cleared here, so
            // the next execution runs.
            CommandDefinition definition = SolvitraCommandManager.GetDefinition(e.Command);
            if (definition != null)
            {
                if (definition.IgnoreNextExecution)
                {
                    definition.IgnoreNextExecution = false;
                    return;
                }
            }

            // An execution of a toggle definition with no parameter flips its state before the
            // delegate runs. For example, a definition that is off becomes on, and a delegate that
            // reads the definition's IsToggled already sees true. The setter also raises the Icon
            // change notification. An execution that carries a parameter leaves the state alone.
            if (e.Parameter == null && definition is ToggleButtonCommand toggle)
            {
                toggle.IsToggled = !toggle.IsToggled;
            }

            ExecuteCommandData args = new ExecuteCommandData(e.Command);
            args.Handled = e.Handled;
            args.OriginalSource = e.OriginalSource;
            args.Sender = sender as UIElement;
            args.Source = e.Source;

            try
            {
                // Handled defaults to true here, and the delegate sets it to false to let the
                // event keep routing.
                args.Handled = true;
                if (_isAsync)
                {
                    // The delegate runs on a pool thread, and the await rethrows its exception
                    // into the catch below. The event handler returns to the router at this await,
                    // so the finally block runs only after the task completes.
                    Task task = Task.Factory.StartNew(() => _executeHandler(args));
                    await Task.WhenAll(task);
                }
                else
                {
                    _executeHandler(args);
                }
            }
            catch (Exception ex)
            {
                // Nothing follows the try statement, so falling through here ends the call just as
                // the generic binding's return does. The finally block still runs.
                if (_isAsync && ex is OperationCanceledException)
                {
                    // This is okay, we don't want a modal wrapping exceptions
                }
                else
                {
                    // For a RoutedCommand, the message names the command and the method of the
                    // execute delegate. Any other command gets the plain wrapper.
                    RoutedCommand routedCommand = e.Command as RoutedCommand;
                    if (routedCommand == null || _executeHandler.Method == null)
                    {
                        throw new ExecuteCommandException(ex);
                    }
                    else
                    {
                        string message =
                            LORVIVIO.Editor.Resources.ErrorStringTable.GetString(
                                "CustomExecuteExceptionMessage",
                                new object[2] { (e.Command as RoutedCommand).Name, _executeHandler.Method.Name });
                        throw new ExecuteCommandException(message, ex);
                    }
                }
            }
            finally
            {
                // Runs whether the delegate succeeded or failed.
                e.Handled = args.Handled;
            }
        }
        #endregion
    }
}
