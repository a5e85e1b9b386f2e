using System;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents a command that the user can run from an interactive console application.
    /// </summary>
    public abstract class ConsoleCommand
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="ConsoleCommand"/> class.
        /// </summary>
        /// <param name="key">
        /// The name the user types to run the command.
        /// </param>
        /// <param name="helpSummary">
        /// The one line help text shown in the command list.
        /// </param>
        /// <param name="helpDescription">
        /// The detailed help text shown by the help command.
        /// </param>
        protected ConsoleCommand(string key, string helpSummary, string helpDescription)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            this.Key = key;
            this.HelpSummary = helpSummary;
            this.HelpDescription = helpDescription;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the name the user types to run the command.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the one line help text shown in the command list.
        /// </summary>
        public string HelpSummary { get; }

        /// <summary>
        /// Gets the detailed help text shown by the help command.
        /// </summary>
        public string HelpDescription { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Runs the command with the arguments the user typed after its name. An exception
        /// thrown by the handler is logged and gives <see cref="ConsoleCommandResult.Faulted"/>.
        /// </summary>
        /// <param name="arguments">
        /// The arguments that followed the command name.
        /// </param>
        /// <param name="log">
        /// The log that receives the command's errors.
        /// </param>
        /// <returns>
        /// The result of running the command.
        /// </returns>
        public ConsoleCommandResult Invoke(string[] arguments, ILog log)
        {
            try
            {
                return this.InvokeCore(arguments ?? new string[0], log);
            }
            catch (Exception ex)
            {
                log.ToolException(ex, "Command '{0}' failed.", this.Key);
                return ConsoleCommandResult.Faulted;
            }
        }

        /// <summary>
        /// When overridden in a derived class, runs the command.
        /// </summary>
        /// <param name="arguments">
        /// The arguments that followed the command name; never null.
        /// </param>
        /// <param name="log">
        /// The log that receives the command's errors.
        /// </param>
        /// <returns>
        /// The result of running the command.
        /// </returns>
        protected abstract ConsoleCommandResult InvokeCore(string[] arguments, ILog log);
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.ConsoleCommand {Class}
} // LORVIVIO.Editor.Controls {Namespace}
