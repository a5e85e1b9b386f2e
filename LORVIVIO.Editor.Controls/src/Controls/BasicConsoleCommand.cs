using System;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A console command whose handler receives the command name and its raw arguments.
    /// </summary>
    internal class BasicConsoleCommand : ConsoleCommand
    {
        #region Fields
        /// <summary>
        /// The handler that runs the command.
        /// </summary>
        private readonly Action<string, string[]> _handler;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="BasicConsoleCommand"/> class.
        /// </summary>
        /// <param name="key">
        /// The name the user types to run the command.
        /// </param>
        /// <param name="helpInfo">
        /// The help text, used both as summary and as description.
        /// </param>
        /// <param name="handler">
        /// The handler that runs the command.
        /// </param>
        public BasicConsoleCommand(string key, string helpInfo, Action<string, string[]> handler)
            : base(key, helpInfo, helpInfo)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            this._handler = handler;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Passes the command name and the arguments to the handler.
        /// </summary>
        protected override ConsoleCommandResult InvokeCore(string[] arguments, ILog log)
        {
            this._handler(this.Key, arguments);
            return ConsoleCommandResult.Ok;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.BasicConsoleCommand {Class}
} // LORVIVIO.Editor.Controls {Namespace}
