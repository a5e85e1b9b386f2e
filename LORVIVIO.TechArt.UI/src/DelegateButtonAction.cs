using System;
using LORVIVIO.Editor;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Wraps plain delegates as a button action; the parameter is resolved by the base class.
    /// </summary>
    public class DelegateButtonAction<T> : ButtonAction<T>
    {
        #region Fields
        /// <summary>
        /// The function to call when trying to work out whether this action can execute.
        /// </summary>
        private readonly Func<T, bool> _canExecute;

        /// <summary>
        /// The function to call when execute this action.
        /// </summary>
        private readonly Action<T> _execute;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateButtonAction{T}"/> class.
        /// </summary>
        /// <param name="execute">
        /// The delegate that should be called when the action is executed.
        /// </param>
        /// <param name="canExecute">
        /// The delegate that should be called when the action should check
        /// whether it can be executed.
        /// </param>
        /// <param name="resolver">
        /// The function to call when trying to resolve the parameter for the command.
        /// </param>
        public DelegateButtonAction(
            Action<T> execute,
            Func<T, bool> canExecute,
            ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
            // Neither delegate is checked for null, so a null one throws only when it is called.
            this._execute = execute;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateButtonAction{T}"/> class.
        /// </summary>
        /// <param name="execute">
        /// The delegate that should be called when the action is executed.
        /// </param>
        /// <param name="resolver">
        /// The function to call when trying to resolve the parameter for the command.
        /// </param>
        public DelegateButtonAction(
            Action<T> execute,
            ParameterResolverDelegate<T> resolver)
            : base(resolver)
        {
            this._execute = execute;
            // Without a predicate, the action can always execute.
            this._canExecute = (T _) => true;
        }
        #endregion // Constructors

        #region Methods

        public override bool CanExecute(T commandParameter)
        {
            // Called whenever the UI checks whether the command is enabled, so this predicate
            // should stay cheap.
            return this._canExecute(commandParameter);
        }

        public override void Execute(T commandParameter)
        {
            this._execute(commandParameter);
        }
        #endregion // Methods
    }
}
