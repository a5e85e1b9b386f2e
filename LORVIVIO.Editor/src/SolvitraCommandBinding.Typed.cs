/*
 * Adapts a WPF CommandBinding so its CanExecute and Executed routed events reach strongly typed
 * delegates that take one CanExecuteCommandData<T> or ExecuteCommandData<T>. Each wrapper first
 * resolves the command parameter, either by casting the event's parameter to T or, when that
 * parameter is null, by asking SolvitraCommandManager to derive a value from the key gesture that
 * fired the command. It then copies the routing state from the event into the data object, calls
 * the delegate, and copies Handled and ContinueRouting back. Exceptions thrown by the delegates
 * are wrapped in CanExecuteCommandException or ExecuteCommandException. An asynchronous binding
 * runs the execute delegate on a pool thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LORVIVIO.Editor.Resources;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Represents a command binding that specific handler and can execute the command.
    /// </summary>
    /// <typeparam name="T">
    /// The parameter type specific to this button command.
    /// </typeparam>
    internal sealed class SolvitraCommandBinding<T> : CommandBinding
    {
        #region Fields
        /// <summary>
        /// The handler that determines whether the command can be executed.
        /// </summary>
        private CanExecuteCommandDelegate<T> _canExecuteHandler;

        /// <summary>
        /// The handler that executes the command.
        /// </summary>
        private ExecuteCommandDelegate<T> _executeHandler;

        /// <summary>
        /// Set only by the four-argument constructor. When true, the execute delegate runs through
        /// Task.Factory.StartNew, and an OperationCanceledException is absorbed instead of being
        /// wrapped.
        /// </summary>
        private bool _isAsync;
        #endregion

        #region Constructors
        /// <summary>
        /// Runs once for each closed type, so SolvitraCommandBinding&lt;int&gt; and
        /// SolvitraCommandBinding&lt;string&gt; each run it separately. It runs before the first
        /// instance of that type is built, so the utility is initialised before any wrapper below
        /// calls it.
        /// </summary>
        static SolvitraCommandBinding()
        {
            SolvitraCommandBindingUtil.Initialise();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="SolvitraCommandBinding{T}"/> class.
        /// </summary>
        internal SolvitraCommandBinding(
            ICommand command,
            ExecuteCommandDelegate<T> executeHandler,
            CanExecuteCommandDelegate<T> canExecuteHandler)
            : base(command)
        {
            // A null delegate leaves the matching routed event unsubscribed, so this binding adds
            // no handler to that event.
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
        /// Initialises a new instance of the <see cref="SolvitraCommandBinding{T}"/> class.
        /// </summary>
        internal SolvitraCommandBinding(
            ICommand command,
            ExecuteCommandDelegate<T> executeHandler,
            CanExecuteCommandDelegate<T> canExecuteHandler,
            bool isAsync)
            : base(command)
        {
            // This constructor differs from the three-argument one only by this flag. The
            // three-argument one leaves the flag false, so its execution is synchronous.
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
        /// Resolves the parameter using the arguments that got passed with the event and the input
        /// gesture that was attatched to the event.
        /// </summary>
        /// <param name="gesture">
        /// The input gesture that was attatched to the event that should be queried if the argument is
        /// null.
        /// </param>
        /// <param name="rawParameter">
        /// The raw argument that was passed through with the event.
        /// </param>
        /// <returns>
        /// The resolved argument for the command.
        /// </returns>
        private T ResolveCommandParameter(KeyGesture gesture, object rawParameter)
        {
            T resolvedParameter;
            resolvedParameter = default(T);

            try
            {
                // A non-null event parameter takes priority over anything the gesture could
                // supply. The gesture is consulted only when nothing was passed.
                if (rawParameter != null)
                {
                    if (typeof(T).IsValueType)
                    {
                        // Unboxing needs the exact type. A boxed 5 gives 5 when T is int, but the
                        // same box with T of long throws InvalidCastException, which the first
                        // catch passes on unchanged.
                        resolvedParameter = (T)rawParameter;
                    }
                    else
                    {
                        resolvedParameter = (T)rawParameter;
                        if (rawParameter != null && resolvedParameter == null)
                        {
                            string errorMessage =
                                ErrorStringTable.GetString(
                                    "CommandCastExceptionMessage",
                                    new object[] { rawParameter.GetType().Name, typeof(T).Name });
                            throw new InvalidCastException(errorMessage);
                        }
                    }
                }
                else
                {
                    // A null parameter arises, for example, from a key gesture that carries no
                    // CommandParameter. The manager derives the value from the gesture and from
                    // this binding's command.
                    resolvedParameter = SolvitraCommandManager.GetParameter<T>(gesture, this.Command);
                }
            }
            catch (InvalidCastException)
            {
                // Cast failures keep their own message and stack trace instead of being wrapped a
                // second time.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception from the try block is turned into an InvalidCastException,
                // with the original kept as the inner exception.
                string errorMessage =
                    ErrorStringTable.GetString(
                        "CommandCastExceptionMessage",
                        new object[] { rawParameter.GetType().Name, typeof(T).Name });

                errorMessage += " See inner exception for details.";
                throw new InvalidCastException(errorMessage, ex);
            }

            return resolvedParameter;
        }

        /// <summary>
        /// Handles wrapping the can execute handler with the argument resolvers.
        /// </summary>
        private void WrapCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_canExecuteHandler == null)
            {
                return;
            }

            // The gesture is read from the event before the delegate runs, so parameter resolution
            // can fall back on it.
            KeyGesture gesture = SolvitraCommandBindingUtil.GetExecutedKeyGesture(e);
            T resolvedParameter = ResolveCommandParameter(gesture, e.Parameter);
            CanExecuteCommandData<T> args = new CanExecuteCommandData<T>(e.Command, resolvedParameter);
            // The current routing flags are seeded into the data object. A delegate that leaves
            // them alone therefore hands them back unchanged in the finally block.
            args.ContinueRouting = e.ContinueRouting;
            args.Handled = e.Handled;
            // This is taken from the raw event parameter, so the delegate can tell a value
            // resolved from the gesture apart from one that was passed in.
            args.OriginalParameterWasNull = e.Parameter == null;
            args.OriginalSource = e.OriginalSource;
            args.Sender = sender as UIElement;
            args.Source = e.Source;

            try
            {
                e.CanExecute = _canExecuteHandler(args);
            }
            catch (Exception ex)
            {
                // The command is reported as disabled before the exception is rethrown, so a
                // failing predicate leaves the command unavailable.
                e.CanExecute = false;

                RoutedCommand routedCommand = e.Command as RoutedCommand;
                // For a RoutedCommand, the message names the command and the method of the execute
                // delegate. Any other command gets the plain wrapper.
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
                // Runs even when the delegate throws, so a delegate that changed Handled or
                // ContinueRouting before failing still affects routing.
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

            // IgnoreNextExecution is a one-shot switch. The first execution after it is set is
            // skipped and the flag is cleared, so the execution after that runs normally.
            CommandDefinition definition = SolvitraCommandManager.GetDefinition(e.Command);
            if (definition != null)
            {
                if (definition.IgnoreNextExecution)
                {
                    definition.IgnoreNextExecution = false;
                    return;
                }
            }

            KeyGesture gesture = SolvitraCommandBindingUtil.GetExecutedKeyGesture(e);
            // The parameter is resolved on the calling thread before any task starts. A cast
            // failure therefore surfaces here, and the delegate is not invoked.
            T parameter = ResolveCommandParameter(gesture, e.Parameter);

            ExecuteCommandData<T> args = new ExecuteCommandData<T>(e.Command, parameter);
            args.Handled = e.Handled;
            args.OriginalParameterWasNull = e.Parameter == null;
            args.OriginalSource = e.OriginalSource;
            args.Sender = sender as UIElement;
            args.Source = e.Source;

            try
            {
                // Handled is set to true once the delegate is about to run. A delegate lets the
                // event keep routing by setting it back to false.
                args.Handled = true;
                if (_isAsync)
                {
                    // The delegate runs on a pool thread. The await resumes on the captured
                    // context and rethrows the delegate's exception into the catch below. The
                    // event handler itself returns to the router at this await, so the finally
                    // block and the gesture step run only after the task completes.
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
                // An OperationCanceledException, such as the one
                // SearchData.ThrowIfCancellationRequested throws after reporting the search
                // finished with no results, ends an async execution quietly. The return also skips
                // the gesture step below.
                if (_isAsync && ex is OperationCanceledException)
                {
                    // This is okay, we don't want a modal wrapping exceptions
                    return;
                }
                else
                {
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
                // Handled is copied back whether the delegate returned or threw.
                e.Handled = args.Handled;
            }

            // Only an execution with a gesture and no explicit parameter reaches HandleExecution,
            // and only after the delegate completed without throwing. HandleExecution receives the
            // parameter that was resolved from that gesture.
            if (e.Parameter == null && gesture != null)
            {
                SolvitraCommandBindingUtil.HandleExecution(definition, gesture, parameter);
            }
        }
        #endregion
    }
}
