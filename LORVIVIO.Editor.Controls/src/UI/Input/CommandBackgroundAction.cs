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
    public abstract class CommandBackgroundAction<T> : CommandActionBase<T>
        where T : UIElement
    {
        private CommandEntryLock _entryLock;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBackgroundAction{T}"/> class.
        /// </summary>
        protected CommandBackgroundAction(RoutedCommand command)
            : base(command)
        {
            _entryLock = new CommandEntryLock();
            // On by default, unlike the async variant, so a second run cannot start while the
            // background work is pending.
            PreventReentry = true;
            Executed += OnExecuted;
            CanExecute += QueryCanExecute;
        }
        #endregion

        public bool PreventReentry { private get; set; }

        public CommandEntryLock ReentryLock
        {
            set
            {
                if (_entryLock.IsLocked)
                {
                    throw new InvalidOperationException(
                        "Unable to set entry lock if currently locked."
                    );
                }

                _entryLock = value ?? throw new ArgumentNullException();
            }
        }

        #region Methods
        public static void Bind<TAction>()
            where TAction : CommandBackgroundAction<T>, new()
        {
            new TAction().BindCore();
        }

        public static void Bind<TAction>(T element)
            where TAction : CommandBackgroundAction<T>, new()
        {
            new TAction().BindCore(element);
        }

        /// <summary>
        /// When overridden by the rived class carries out the Executed response of the command.
        /// </summary>
        /// <param name="e">
        /// The arguments of the routed command.
        /// </param>
        protected virtual void OnExecutedOverride(ICommandRoutedArgs e)
        {
        }

        /// <summary>
        /// When overridden by the derived class determines if the command can be executed in is
        /// in the current state.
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
            // The lock is taken and released on the UI thread; only the override runs on the
            // thread pool.
            using (_entryLock.Lock())
            {
                // The arguments are built before switching threads, because routed event args
                // belong to the UI thread.
                ICommandRoutedArgs args = CreateRoutedArguments(sender, e);
                // The override runs on a pool thread, so it must not touch UI elements directly.
                await Task.Run(() => {
                    OnExecutedOverride(args);
                });
            }
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        private void QueryCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disables the command while any run holds the lock, when reentry prevention is on.
            if (PreventReentry && _entryLock.IsLocked)
            {
                e.CanExecute = false;
                return;
            }

            ICommandRoutedArgs args = CreateRoutedArguments(sender, e);
            e.CanExecute = QueryCanExecuteOverride(args);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Input.CommandBackgroundAction<T> {Class} {Abstract}
} // LORVIVIO.Editor.UI.Input {Namespace}
