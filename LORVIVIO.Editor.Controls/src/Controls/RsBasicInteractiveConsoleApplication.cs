using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.Base.Math;
using LORVIVIO.Base.OS;

#pragma warning disable SA1401 // Fields must be private

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a base implementation for building interactive console applications.
    /// </summary>
    public abstract class RsBasicInteractiveConsoleApplication : RsBasicConsoleApplication
    {
        #region Constants
        /// <summary>
        /// The cross-cutting concern log context string used when logging user input data.
        /// </summary>
        protected const string CommandLogCtx = "Command";

        /// <summary>
        /// The name of the command line argument that holds the script file to execute.
        /// </summary>
        protected const string OptionScript = "script";

        /// <summary>
        /// The name of the command line argument that single command to execute prior to exit.
        /// </summary>
        protected const string OptionCommand = "command";

        /// <summary>
        /// The name of the help console command.
        /// </summary>
        private const string CommandHelp = "help";

        /// <summary>
        /// The name of the exit console command.
        /// </summary>
        private const string CommandExit = "exit";

        /// <summary>
        /// The name of the clear console command.
        /// </summary>
        private const string CommandClear = "clear";

        /// <summary>
        /// The name of the clear title statistics console command.
        /// </summary>
        private const string CommandClearTitleStatistics = "clear-title-statistics";

        /// <summary>
        /// The name of the execute script console command.
        /// </summary>
        private const string CommandExecuteScript = "execute-script";

        /// <summary>
        /// The name of the set log level console command.
        /// </summary>
        private const string CommandSetLogLevel = "set-log-level";
        #endregion

        #region Fields
        /// <summary>
        /// The registered console commands, keyed by command name.
        /// </summary>
        private readonly IDictionary<string, ConsoleCommand> _commands =
            new SortedDictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RsBasicInteractiveConsoleApplication"/> class.
        /// </summary>
        protected RsBasicInteractiveConsoleApplication()
        {
            RegisterCommandlineArg(OptionScript, LongOption.ArgType.Optional, "Command script filename to execute.");
            RegisterCommandlineArg(OptionCommand, LongOption.ArgType.Optional, "Single command to run prior to exiting.");

            RegisterConsoleCommand(
                CommandClear,
                new LongOption[0],
                ClearCommandHandler,
                "Clears the console window.",
                "The clear command clears all output from the active console window.");

            RegisterConsoleCommand(
                CommandClearTitleStatistics,
                new LongOption[0],
                ClearTitleStatisticsCommandHandler,
                "Clears the console title statistics.",
                "This command resets the exception, error and warning counts in the applications title back to zero.");

            RegisterConsoleCommand(CommandExecuteScript, ScriptCommandHandler, "Runs a script.");
            RegisterConsoleCommand(CommandExit, (_, __) => { }, "Exit console.");
            RegisterConsoleCommand(CommandHelp, HelpCommandHandler, "Display this command/help information.");
            RegisterConsoleCommand(CommandSetLogLevel, SetLogLevelCommandHandler, "Sets the current log level.");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the text displayed in the console before accepting console user input.
        /// </summary>
        protected virtual string CaretText => "?";

        /// <summary>
        /// Gets a value indicating whether to run a single trailing console argument as a script.
        /// </summary>
        protected virtual bool TreatSingleTrailingArgumentAsScript => true;
        #endregion

        #region Methods
        /// <summary>
        /// The main application method that provides all of the applications core logic.
        /// </summary>
        /// <returns>
        /// A integer that provides the return code of the application, zero is equal to success; any other
        /// value is equal to failure.
        /// </returns>
        protected sealed override int ConsoleMain()
        {
            // A script, named by the option or given as the only trailing argument, takes
            // precedence over a single command, and both take precedence over the interactive
            // loop. Only one of the three modes ever runs.
            if (CommandLineArgumentProvider.ContainsOption(OptionScript) ||
                (this.TreatSingleTrailingArgumentAsScript && CommandLineArgumentProvider.TrailingArguments.Count == 1))
            {
                string scriptFilename;
                if (CommandLineArgumentProvider.ContainsOption(OptionScript))
                {
                    scriptFilename = (string)CommandLineArgumentProvider[OptionScript];
                }
                else
                {
                    Log.Message("Found trailing argument. Trying to execute as script");
                    scriptFilename = CommandLineArgumentProvider.TrailingArguments[0];
                }

                // An option value that is not a string makes this cast throw. The script's own
                // exit line does not affect the process exit code.
                this.ExecuteScript(scriptFilename);
            }
            else if (CommandLineArgumentProvider.ContainsOption(OptionCommand))
            {
                string command = (String)CommandLineArgumentProvider[OptionCommand];
                // Any result other than the default value of ConsoleCommandResult returns 1
                // straight away and skips ExitCodeLogic, so a logged error in the command is not
                // consulted in that case.
                if (HandleCommand(command) != default(ConsoleCommandResult))
                {
                    return 1;
                }
            }
            else
            {
                ProcessConsoleInput();
            }

            // Script mode and the interactive loop always end here, so their exit code comes only
            // from the log state and not from command results.
            return this.ExitCodeLogic();
        }

        /// <summary>
        /// Returns a exit code that is zero if no errors were encountered; and one otherwise.
        /// </summary>
        /// <returns>Zero or one depending of the state of the log.</returns>
        protected int StandardExitCodeLogic()
        {
            return LogStatistics.HasErrors ? 1 : 0;
        }

        /// <summary>
        /// The logic used to compute the exit code that is returned from the <see cref="ConsoleMain"/> selection
        /// logic.
        /// </summary>
        /// <returns>0 if no errors were captured during execution; 1 otherwise.</returns>
        protected virtual int ExitCodeLogic()
        {
            return this.StandardExitCodeLogic();
        }

        /// <summary>
        /// Handles the 'clear' console command.
        /// </summary>
        /// <param name="options"></param>
        protected void ClearCommandHandler(Getopt options)
        {
            // Clearing happens under the console log lock so it does not cut across a log line
            // that is being written.
            lock (ThreadedConsoleLog.Lock)
            {
                Console.Clear();
            }
        }

        /// <summary>
        /// Handles the 'clear-title-statistics' console command.
        /// </summary>
        /// <param name="options"></param>
        protected void ClearTitleStatisticsCommandHandler(Getopt options)
        {
            TitleStatisticsTarget.Clear();
        }

        /// <summary>
        /// Handles the 'help' console command.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        protected virtual void HelpCommandHandler(string command, string[] arguments)
        {
            if (arguments.Length == 0)
            {
                Log.MessageCtx(CommandLogCtx, "Available console commands:");

                // Max throws on an empty sequence. Here it cannot, because the constructor always
                // registers the built-in commands first.
                int maxCmdLength = _commands.Keys.Max(cmd => cmd.Length);
                // The dictionary is a SortedDictionary, so commands are listed in case-insensitive
                // alphabetical order. Padding to the longest key keeps the summaries in one
                // column; with keys of 4 and 22 characters, "help" is padded to 22.
                foreach (var c in _commands.Values)
                {
                    Log.MessageCtx(CommandLogCtx, "{0}\t{1}", c.Key.PadRight(maxCmdLength), c.HelpSummary);
                }
            }
            else
            {
                // Each argument is looked up on its own, so "help exit clear" prints three
                // entries. Lookups ignore case because of the dictionary comparer.
                foreach (var cmd in arguments)
                {
                    ConsoleCommand c;
                    if (_commands.TryGetValue(cmd, out c))
                    {
                        Log.MessageCtx(CommandLogCtx, "\n{0} -- {1}\n\n{2}", c.Key, c.HelpSummary, c.HelpDescription);
                    }
                    else
                    {
                        Log.MessageCtx(CommandLogCtx, "{0} is not a valid command.", cmd);
                    }
                }
            }
        }

        protected void PrettyPrintTable<T>(String header, IEnumerable<T> objects, Action<T> formatter)
        {
            // The whole table is written under the console log lock, so log output from other
            // threads cannot interleave with its rows or change the colours in the middle of it.
            lock (ThreadedConsoleLog.Lock)
            {
                ConsoleColor fg = Console.ForegroundColor;
                ConsoleColor bg = Console.BackgroundColor;

                int count = 0;
                Console.WriteLine();
                Console.WriteLine(header);
                try
                {
                    foreach (T row in objects)
                    {
                        // Rows alternate colours. Row 0 is dark gray on gray and row 1 is gray on
                        // dark gray. The count afterwards is the number of rows the formatter
                        // completed.
                        Console.ForegroundColor = (count % 2 == 0 ? ConsoleColor.DarkGray : ConsoleColor.Gray);
                        Console.BackgroundColor = (count % 2 == 0 ? ConsoleColor.Gray : ConsoleColor.DarkGray);
                        formatter(row);
                        count++;
                    }
                }
                finally
                {
                    // The colours are restored in finally, so an exception from the enumerator or
                    // the formatter does not leave the console in the last row colours.
                    Console.ForegroundColor = fg;
                    Console.BackgroundColor = bg;
                }

                Console.WriteLine("({0} items)", count);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Registers a new console command for the console application.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="handler"></param>
        /// <param name="helpInfo"></param>
        public void RegisterConsoleCommand(string key, Action<string, string[]> handler, string helpInfo)
        {
            // Dictionary.Add throws on a duplicate key. Keys are compared ignoring case, so
            // registering "Help" after "help" fails, and subclasses cannot re-register a built-in
            // name.
            _commands.Add(key, new BasicConsoleCommand(key, helpInfo, handler));
        }

        /// <summary>
        /// Registers a new console command for the console application.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="options"></param>
        /// <param name="handler"></param>
        /// <param name="helpSummary"></param>
        /// <param name="helpDescription"></param>
        public void RegisterConsoleCommand(
            string key, LongOption[] options, Action<Getopt> handler, string helpSummary, string helpDescription)
        {
            _commands.Add(key, new GetoptConsoleCommand(key, helpSummary, helpDescription, options, handler));
        }

        /// <summary>
        /// Placeholder method to handle commands that haven't been handled.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        protected virtual ConsoleCommandResult CommandNotImplementedHandler(string command, string[] arguments)
        {
            // This is logged as an error, so an unknown command raises the error count and, in
            // script or interactive mode, turns the exit code into 1.
            Log.ErrorCtx(CommandLogCtx, "Command '{0}' ({1} arguments) not implemented.  Ignoring.", command, arguments.Length);
            return ConsoleCommandResult.Ignored;
        }

        /// <summary>
        /// Handle a particular commandString.
        /// </summary>
        /// <param name="commandString"></param>
        private ConsoleCommandResult HandleCommand(string commandString)
        {
            if (String.IsNullOrEmpty(commandString))
            {
                return ConsoleCommandResult.Ignored;
            }

            string[] cmdParts = CommandLineStringSplitter.Split(commandString);
            if (cmdParts.Length == 0)
            {
                return ConsoleCommandResult.Ignored;
            }

            // The name is lowercased here although the dictionary already ignores case. This keeps
            // the literal comparison with CommandExit in ProcessCommand working for "EXIT".
            String command = cmdParts[0].ToLower();
            String[] arguments = null;
            if (cmdParts.Length > 1)
            {
                // Only the parts after the command name become arguments. "set-log-level Debug"
                // gives one argument, "Debug".
                arguments = new String[cmdParts.LongLength - 1];
                Array.Copy(cmdParts, 1, arguments, 0, cmdParts.Length - 1);
            }

            // Handlers always receive a non-null array, which is empty when no arguments were
            // given, so they can read arguments.Length without a null check.
            return ProcessCommand(command, arguments ?? new String[0]);
        }

        private void PrettyPrintCaret()
        {
            lock (ThreadedConsoleLog.Lock)
            {
                Console.Write("{0} > ", CaretText);
            }
        }

        /// <summary>
        /// Process the user's command-line console command.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        private ConsoleCommandResult ProcessCommand(string command, string[] arguments)
        {
            lock (ThreadedConsoleLog.Lock)
            {
                Console.WriteLine();
            }

            ConsoleCommandResult result;
            ConsoleCommand consoleCommand;
            // Exit is intercepted before the lookup, so the registered exit handler is never
            // invoked and only serves to list the command in help.
            if (command == CommandExit)
            {
                result = ConsoleCommandResult.Exit;
            }
            else if (_commands.TryGetValue(command, out consoleCommand))
            {
                result = consoleCommand.Invoke(arguments, Log);
            }
            else
            {
                result = CommandNotImplementedHandler(command, arguments);
            }

            // We need to block for a moment to give the event some chance to process.
            var wrapper = LogFactory.ApplicationConsoleLog as AsyncTargetWrapper;
            if (wrapper != null)
            {
                // Waiting until the async console target has drained makes the command's own log
                // output appear before the trailing blank line and the next caret. The loop has no
                // timeout.
                while (wrapper.HasQueuedMessages)
                {
                    Thread.Sleep(25);
                }
            }

            lock (ThreadedConsoleLog.Lock)
            {
                Console.WriteLine();
            }

            return result;
        }

        /// <summary>
        /// Process the user's command-line console command.
        /// </summary>
        private void ProcessConsoleInput()
        {
            bool continueConsole = true;
            while (continueConsole)
            {
                PrettyPrintCaret();
                String commandString = Console.ReadLine();

                // A null from ReadLine means standard input has ended, for example when input is
                // redirected or the stream is closed. It is treated like the exit command, so the
                // loop cannot spin on end of input.
                if (commandString == null || HandleCommand(commandString) == ConsoleCommandResult.Exit)
                {
                    Log.MessageCtx(CommandLogCtx, "Exiting...");
                    continueConsole = false;
                }
            }
        }

        /// <summary>
        /// Sets the current log level.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void SetLogLevelCommandHandler(String command, string[] arguments)
        {
            // Exactly one argument is required. On a wrong count the help handler is called with
            // the same arguments, so with zero arguments the full command list is printed.
            if (arguments.Length != 1)
            {
                Log.Error("Invalid number of arguments ({0}); expecting 1: <LEVEL>.", arguments.Length);
                HelpCommandHandler(command, arguments);
                return;
            }

            String level = arguments[0];

            LogLevel parsedLevel;
            LogLevel currentLevel = LogFactory.CurrentLogLevel;

            // The level is parsed without regard to case, so "debug" and "DEBUG" both match.
            // Enum.TryParse also accepts numeric strings, including values that are not defined in
            // LogLevel.
            if (!Enum.TryParse(level, true, out parsedLevel))
            {
                Log.ErrorCtx(
                    CommandLogCtx,
                    "Log level: {0} is not valid. The log level is currently {1} and has not been changed.",
                    level,
                    currentLevel);
            }
            else if (currentLevel != parsedLevel)
            {
                LogFactory.CurrentLogLevel = parsedLevel;
                Log.MessageCtx(CommandLogCtx, "The log level has changed from {0} to {1}.", currentLevel, parsedLevel);
            }
            else
            {
                Log.MessageCtx(CommandLogCtx, "The log level is already set to {0}.", currentLevel);
            }
        }

        /// <summary>
        /// Handles the 'execute-script' console command.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        private void ScriptCommandHandler(String command, String[] arguments)
        {
            if (arguments.Length != 1)
            {
                Log.Error("Invalid number of arguments ({0}); expecting 1: <FILE>.", arguments.Length);
                HelpCommandHandler(command, arguments);
                return;
            }

            String filename = arguments[0];
            ExecuteScript(filename);
        }

        /// <summary>
        /// Executes a script file.
        /// </summary>
        /// <param name="scriptFileName"></param>
        protected void ExecuteScript(string scriptFileName)
        {
            // Check filename.
            if (File.Exists(scriptFileName))
            {
                using (StreamReader sr = new StreamReader(scriptFileName))
                {
                    string line = string.Empty;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Lines starting with "#" or "//" are comments. A leading space means the
                        // line is no longer treated as a comment and is run as a command. Empty
                        // lines reach HandleCommand and are ignored there.
                        if (line.StartsWith("#") || line.StartsWith("//"))
                        {
                            Log.DebugCtx(CommandLogCtx, "Skipping: {0}", line);
                        }
                        else
                        {
                            Log.MessageCtx(CommandLogCtx, "Executing: {0}", line);
                            // A script can call execute-script on itself. The recursion has no
                            // depth guard, and each level keeps its own file reader open.
                            ConsoleCommandResult result = HandleCommand(line);
                            // An exit line stops only this script. When the script was started by
                            // execute-script from the interactive loop, the loop goes on, because
                            // this handler's own result is not Exit.
                            if (ConsoleCommandResult.Exit == result)
                            {
                                Log.MessageCtx(CommandLogCtx, "Exiting script...");
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // A missing file is logged as an error, so running a script file that does not
                // exist still ends with exit code 1 through StandardExitCodeLogic.
                Log.ErrorCtx(CommandLogCtx, "Script file: {0} does not exist.", scriptFileName);
            }
        }
        #endregion
    } // RsBasicInteractiveConsoleApplication
} // LORVIVIO.Editor.Controls
