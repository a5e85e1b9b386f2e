using System;
using System.Windows;
using System.Windows.Input;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// Provides the data common to the execute and can-execute handlers of a command.
    /// </summary>
    public abstract class CommandData
    {
        #region Fields
        private readonly ICommand _command;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance for the specified command.
        /// </summary>
        protected CommandData(ICommand command)
        {
            _command = command;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the command being executed or queried.
        /// </summary>
        public ICommand Command
        {
            get { return _command; }
        }

        /// <summary>
        /// Gets or sets the element the routed event was first raised on.
        /// </summary>
        public Object OriginalSource { get; set; }

        /// <summary>
        /// Gets or sets the element whose command binding handles the command.
        /// </summary>
        public UIElement Sender { get; set; }

        /// <summary>
        /// Gets or sets the element that raised the routed event.
        /// </summary>
        public Object Source { get; set; }
        #endregion
    } // LORVIVIO.Editor.CommandData {Class}

    /// <summary>
    /// Handles the execution of a command.
    /// </summary>
    public delegate void ExecuteCommandDelegate(ExecuteCommandData data);

    /// <summary>
    /// Handles the execution of a command with a typed parameter.
    /// </summary>
    public delegate void ExecuteCommandDelegate<T>(ExecuteCommandData<T> data);

    /// <summary>
    /// Decides whether a command can execute.
    /// </summary>
    public delegate bool CanExecuteCommandDelegate(CanExecuteCommandData data);

    /// <summary>
    /// Decides whether a command with a typed parameter can execute.
    /// </summary>
    public delegate bool CanExecuteCommandDelegate<T>(CanExecuteCommandData<T> data);

    /// <summary>
    /// Resolves the object a command action works on from the command's data.
    /// </summary>
    public delegate T ParameterResolverDelegate<T>(CommandData data);

    /// <summary>
    /// The exception thrown when a command's can-execute handler fails.
    /// </summary>
    public class CanExecuteCommandException : Exception
    {
        public CanExecuteCommandException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }

        public CanExecuteCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    } // LORVIVIO.Editor.CanExecuteCommandException {Class}

    /// <summary>
    /// The exception thrown when a command's execute handler fails.
    /// </summary>
    public class ExecuteCommandException : Exception
    {
        public ExecuteCommandException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }

        public ExecuteCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    } // LORVIVIO.Editor.ExecuteCommandException {Class}
} // LORVIVIO.Editor {Namespace}
