using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides a base class for defining actions that are executed when a particular command is
    /// executed on a WPF element.
    /// </summary>
    public abstract class CommandAsyncAction<T> : CommandActionBase<T>
        where T : UIElement
    {
        /// <summary>
        /// Counts executions that are still running; it can be shared with other actions through
        /// ReentryLock.
        /// </summary>
        private CommandEntryLock _entryLock;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAsyncAction{T}"/> class.
        /// </summary>
        protected CommandAsyncAction(RoutedCommand command)
            : base(command)
        {
            _entryLock = new CommandEntryLock();
            Executed += OnExecuted;
            CanExecute += QueryCanExecute;
        }
        #endregion

        /// <summary>
        /// Off by default here, so overlapping runs stay allowed unless a caller turns it on.
        /// </summary>
        public bool PreventReentry { private get; set; }

        public CommandEntryLock ReentryLock 
        {
            set
            {
                // Swapping the lock while runs are pending would let them release a lock other
                // than the one they took.
                if (_entryLock.IsLocked)
                {
                    throw new InvalidOperationException(
                        "Unable to set entry lock if currently locked."
                    );
                }

                // Passing the same instance to several actions makes a run of any one of them
                // block all of them.
                _entryLock = value ?? throw new ArgumentNullException();
            }
        }

        #region Methods
        public static void Bind<TAction>()
            where TAction : CommandAsyncAction<T>, new()
        {
            new TAction().BindCore();
        }

        public static void Bind<TAction>(T element)
            where TAction : CommandAsyncAction<T>, new()
        {
            new TAction().BindCore(element);
        }

        /// <summary>
        /// When overridden, carries out the Executed response of the command.
        /// </summary>
        /// <param name="e">
        /// The arguments of the routed command.
        /// </param>
        protected virtual Task OnExecutedOverride(ICommandRoutedArgs e)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// When overridden determines if the command can be executed in is in the current state.
        /// </summary>
        /// <param name="e">
        /// The arguments of the routed command.
        /// </param>
        protected virtual bool QueryCanExecuteOverride(ICommandRoutedArgs e)
        {
            return true;
        }

        /// <summary>
        /// Handles the actions of the command when executed.
        /// </summary>
        private async void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The lock is held until the returned task finishes, not only until the first await,
            // so the command stays disabled for the whole run.
            using (_entryLock.Lock())
            {
                ICommandRoutedArgs args = CreateRoutedArguments(sender, e);
                await OnExecutedOverride(args);
            }
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        private void QueryCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Returns false without consulting the override while any run holds the lock.
            if (PreventReentry && _entryLock.IsLocked)
            {
                e.CanExecute = false;
                return;
            }

            ICommandRoutedArgs args = CreateRoutedArguments(sender, e);
            e.CanExecute = QueryCanExecuteOverride(args);
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.Input namespace
