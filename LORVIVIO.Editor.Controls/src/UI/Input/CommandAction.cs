using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides a base class for defining actions that are executed when a particular command is
    /// executed on a WPF element.
    /// </summary>
    public abstract class CommandAction<T> : CommandActionBase<T>
        where T : UIElement
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAction{T}"/> class.
        /// </summary>
        protected CommandAction(RoutedCommand command)
            : base(command)
        {
            // Handlers are wired in the constructor, so every instance is ready before either Bind
            // overload attaches it.
            Executed += OnExecuted;
            CanExecute += QueryCanExecute;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a fresh TAction through its parameterless constructor and registers it for all
        /// elements of type T.
        /// </summary>
        public static void Bind<TAction>()
            where TAction : CommandAction<T>, new()
        {
            new TAction().BindCore();
        }

        /// <summary>
        /// Creates a fresh TAction and attaches it to the given element only.
        /// </summary>
        public static void Bind<TAction>(T element)
            where TAction : CommandAction<T>, new()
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
            // By default the command is always enabled; override to disable it.
            return true;
        }

        /// <summary>
        /// Handles the actions of the command when executed.
        /// </summary>
        private void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ICommandRoutedArgs args = CreateRoutedArguments(sender, e);
            OnExecutedOverride(args);
        }

        /// <summary>
        /// Checks whether the command can be executed.
        /// </summary>
        private void QueryCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ICommandRoutedArgs args = CreateRoutedArguments(sender, e);
            // Sets CanExecute from the override on every query that reaches this binding.
            e.CanExecute = QueryCanExecuteOverride(args);
        }
        #endregion
    } // LORVIVIO.Editor.UI.Input.CommandAction<T> {Class} {Abstract}
} // LORVIVIO.Editor.UI.Input {Namespace}
