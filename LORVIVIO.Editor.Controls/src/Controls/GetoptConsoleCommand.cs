using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// A console command whose arguments are parsed against a set of long options before its
    /// handler runs.
    /// </summary>
    internal class GetoptConsoleCommand : ConsoleCommand
    {
        #region Fields
        /// <summary>
        /// The options the command accepts.
        /// </summary>
        private readonly LongOption[] _options;

        /// <summary>
        /// The handler that runs the command.
        /// </summary>
        private readonly Action<Getopt> _handler;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="GetoptConsoleCommand"/> class.
        /// </summary>
        /// <param name="key">
        /// The name the user types to run the command.
        /// </param>
        /// <param name="helpSummary">
        /// The one line help text.
        /// </param>
        /// <param name="helpDescription">
        /// The detailed help text.
        /// </param>
        /// <param name="options">
        /// The options the command accepts.
        /// </param>
        /// <param name="handler">
        /// The handler that runs the command.
        /// </param>
        public GetoptConsoleCommand(
            string key, string helpSummary, string helpDescription, LongOption[] options, Action<Getopt> handler)
            : base(key, helpSummary, helpDescription)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            this._options = options ?? new LongOption[0];
            this._handler = handler;
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Parses the arguments and passes them to the handler; arguments that do not parse
        /// give <see cref="ConsoleCommandResult.InvalidArguments"/> and the handler is not run.
        /// </summary>
        protected override ConsoleCommandResult InvokeCore(string[] arguments, ILog log)
        {
            Getopt options;
            try
            {
                options = new Getopt(arguments, this._options, true);
            }
            catch (Exception ex)
            {
                log.Error("Invalid arguments for '{0}': {1}", this.Key, ex.Message);
                return ConsoleCommandResult.InvalidArguments;
            }

            this._handler(options);
            return ConsoleCommandResult.Ok;
        }
        #endregion // Methods
    } // LORVIVIO.Editor.Controls.GetoptConsoleCommand {Class}
} // LORVIVIO.Editor.Controls {Namespace}
