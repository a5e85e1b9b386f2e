using System;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// A command that runs a delegate, and asks another whether it can run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields
        /// <summary>
        /// Decides whether the command can run; null when it always can.
        /// </summary>
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Runs the command.
        /// </summary>
        private readonly Action<object> _execute;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="execute">
        /// Runs the command; it receives the command parameter.
        /// </param>
        /// <param name="canExecute">
        /// Decides whether the command can run; null when it always can.
        /// </param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            this._execute = execute;
            this._canExecute = canExecute;
        }
        #endregion // Constructors

        #region Events
        /// <summary>
        /// Occurs when WPF asks commands to check again whether they can run.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion // Events

        #region Methods
        /// <summary>
        /// Determines whether the command can run with the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The command parameter.
        /// </param>
        /// <returns>
        /// True if it can run.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            return this._canExecute == null || this._canExecute(parameter);
        }

        /// <summary>
        /// Runs the command with the specified parameter.
        /// </summary>
        /// <param name="parameter">
        /// The command parameter.
        /// </param>
        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
        #endregion // Methods
    } // LORVIVIO.Editor.RelayCommand {Class}
} // LORVIVIO.Editor {Namespace}
