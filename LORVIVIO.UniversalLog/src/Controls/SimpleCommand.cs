using System;
using System.Windows.Input;

namespace LORVIVIO.UniversalLog.Controls
{
    /// <summary>
    /// Command that runs a delegate, with or without the command parameter,
    /// depending on constructor chosen.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        /// <summary>
        /// A command object that does absolutely nothing. Can be used in place
        /// of a null command.
        /// </summary>
        public static SimpleCommand EmptyCommand;

        private readonly Action execute;

        private readonly Action<object> executeWithCommand;

        private readonly Predicate<object> predicate;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static SimpleCommand()
        {
            // The predicate always returns false, so bound controls stay disabled and Execute is
            // never reached through them.
            EmptyCommand = new SimpleCommand(null, param => { return false; });
        }

        public SimpleCommand(Action execute)
        {
            this.execute = execute;
            this.predicate = null;
        }

        public SimpleCommand(Action<object> execute)
        {
            this.executeWithCommand = execute;
            this.predicate = null;
        }

        /// <summary>
        /// Only the parameterless action may be combined with a predicate.
        /// </summary>
        public SimpleCommand(Action execute, Predicate<object> predicate)
        {
            this.execute = execute;
            this.predicate = predicate;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Delegates to CommandManager, so WPF re-queries CanExecute on input events; there is
            // no way to raise it directly.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state. 
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // No predicate means always executable.
            if (this.predicate == null)
            {
                return true;
            }
            return this.predicate(parameter);
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        public void Execute(object parameter)
        {
            // The parameterless action wins; the parameter is used only when no parameterless
            // action exists, and with neither nothing runs.
            if (this.execute != null)
            {
                this.execute();
            }
            else
            {
                if (this.executeWithCommand != null)
                {
                    this.executeWithCommand(parameter);
                }
            }
        }
    }
} // LORVIVIO.UniversalLog.Controls namespace
