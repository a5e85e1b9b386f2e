using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LORVIVIO.Base;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Targets;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Provides a base implementation for console applications: command line options,
    /// console logging with message statistics, and the exit code.
    /// </summary>
    public abstract class RsBasicConsoleApplication : IServiceProvider, ITypedServiceProvider
    {
        #region Constants
        /// <summary>
        /// The name of the command line argument that shows the usage text.
        /// </summary>
        protected const string OptionHelp = "help";
        #endregion // Constants

        #region Fields
        /// <summary>
        /// The registered command line options, in registration order.
        /// </summary>
        private readonly List<LongOption> _options = new List<LongOption>();

        /// <summary>
        /// The parsed command line; null until <see cref="ConsoleStartup"/> has run.
        /// </summary>
        private Getopt _getopt;
        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="RsBasicConsoleApplication"/> class.
        /// </summary>
        protected RsBasicConsoleApplication()
        {
            this.Log = LogFactory.ApplicationLog;
            this.LogStatistics = new StatisticsTarget();
            this.TitleStatisticsTarget = new ConsoleTitleStatisticsTarget(this.ApplicationName);
            this.RegisterCommandlineArg(OptionHelp, LongOption.ArgType.None, "Shows this usage information.");
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Gets the parsed command line arguments; null until <see cref="ConsoleStartup"/> has
        /// run.
        /// </summary>
        protected ICommandLineArgumentProvider CommandLineArgumentProvider { get; private set; }

        /// <summary>
        /// Gets the application log.
        /// </summary>
        protected IUniversalLog Log { get; }

        /// <summary>
        /// Gets the counts of the messages logged to the application log while the application
        /// runs.
        /// </summary>
        protected StatisticsTarget LogStatistics { get; }

        /// <summary>
        /// Gets the message counts shown in the console window title.
        /// </summary>
        protected ConsoleTitleStatisticsTarget TitleStatisticsTarget { get; }

        /// <summary>
        /// Gets the name of the application, taken from the entry assembly.
        /// </summary>
        protected virtual string ApplicationName
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? this.GetType().Assembly;
                return assembly.GetName().Name;
            }
        }

        /// <summary>
        /// Gets the registered command line options, in registration order.
        /// </summary>
        protected IReadOnlyList<LongOption> Options
        {
            get { return this._options; }
        }

        /// <summary>
        /// Gets the handle of this process's console window; zero when there is none.
        /// </summary>
        protected IntPtr ConsoleWindowHandle
        {
            get
            {
                try
                {
                    return GetConsoleWindow();
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    return IntPtr.Zero;
                }
            }
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Runs the application with the arguments of the current process.
        /// </summary>
        /// <returns>
        /// The exit code: zero for success.
        /// </returns>
        public int Run()
        {
            return this.Run(Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        /// <summary>
        /// Runs the application with the specified arguments: parses them, runs
        /// <see cref="ConsoleMain"/> and shuts the application log down. An unhandled exception
        /// is logged and gives exit code one.
        /// </summary>
        /// <param name="arguments">
        /// The command line arguments, without the program name.
        /// </param>
        /// <returns>
        /// The exit code: zero for success.
        /// </returns>
        public int Run(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            LogFactory.CreateApplicationConsoleLogTarget();
            this.LogStatistics.Connect(this.Log);
            this.TitleStatisticsTarget.Connect(this.Log);

            int exitCode;
            try
            {
                if (this.ConsoleStartup(arguments))
                {
                    exitCode = this.ConsoleMain();
                }
                else
                {
                    // Asking for help is a successful run; any other refusal to start is not.
                    bool help = this.CommandLineArgumentProvider != null &&
                        this.CommandLineArgumentProvider.ContainsOption(OptionHelp);
                    exitCode = help ? ExitCode.Success : ExitCode.Failure;
                }
            }
            catch (Exception ex)
            {
                this.Log.ToolException(ex, "Unhandled exception in {0}.", this.ApplicationName);
                exitCode = ExitCode.Failure;
            }
            finally
            {
                LogFactory.ApplicationShutdown();
                this.Log.DetachTarget(this.LogStatistics);
                this.Log.DetachTarget(this.TitleStatisticsTarget);
            }

            return exitCode;
        }

        /// <summary>
        /// Registers a command line option. Options must be registered before the arguments
        /// are parsed, in the constructor of the derived class.
        /// </summary>
        /// <param name="name">
        /// The long name of the option.
        /// </param>
        /// <param name="argType">
        /// Whether the option takes a value.
        /// </param>
        /// <param name="description">
        /// The description shown in the usage text.
        /// </param>
        protected void RegisterCommandlineArg(string name, LongOption.ArgType argType, string description)
        {
            this._options.Add(new LongOption(name, argType, description));
        }

        /// <summary>
        /// Parses the command line. When the help option is given the usage text is shown and
        /// the application does not start.
        /// </summary>
        /// <param name="arguments">
        /// The command line arguments.
        /// </param>
        /// <returns>
        /// True if <see cref="ConsoleMain"/> should run; otherwise false.
        /// </returns>
        protected virtual bool ConsoleStartup(string[] arguments)
        {
            this._getopt = new Getopt(arguments, this._options.ToArray());
            this.CommandLineArgumentProvider = new GetoptArgumentProvider(this._getopt);
            if (this.CommandLineArgumentProvider.ContainsOption(OptionHelp))
            {
                this.ShowUsage();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The main application method that provides all of the application's core logic.
        /// </summary>
        /// <returns>
        /// The exit code: zero for success.
        /// </returns>
        protected abstract int ConsoleMain();

        /// <summary>
        /// Writes the usage text for the registered options to the console.
        /// </summary>
        protected void ShowUsage()
        {
            Getopt getopt = this._getopt ?? new Getopt(new string[0], this._options.ToArray());
            lock (ThreadedConsoleLog.Lock)
            {
                Console.WriteLine(this.ApplicationName);
                Console.WriteLine(getopt.Usage());
            }
        }

        /// <summary>
        /// Gets the service of the specified type; the application itself serves the types it
        /// implements.
        /// </summary>
        /// <param name="serviceType">
        /// The type of service to get.
        /// </param>
        /// <returns>
        /// The service, or null when there is none of that type.
        /// </returns>
        public virtual object GetService(Type serviceType)
        {
            if (serviceType != null && serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            if (serviceType == typeof(ICommandLineArgumentProvider))
            {
                return this.CommandLineArgumentProvider;
            }

            return null;
        }

        /// <summary>
        /// Gets the service of the specified type.
        /// </summary>
        /// <typeparam name="TService">
        /// The type of service to get.
        /// </typeparam>
        /// <returns>
        /// The service, or null when there is none of that type.
        /// </returns>
        public TService GetService<TService>() where TService : class
        {
            return this.GetService(typeof(TService)) as TService;
        }
        #endregion // Methods

        #region Nested Types
        /// <summary>
        /// Presents a parsed command line as an <see cref="ICommandLineArgumentProvider"/>.
        /// </summary>
        private sealed class GetoptArgumentProvider : ICommandLineArgumentProvider
        {
            private readonly Getopt _getopt;

            public GetoptArgumentProvider(Getopt getopt)
            {
                this._getopt = getopt;
            }

            public IReadOnlyList<string> TrailingArguments
            {
                get { return this._getopt.TrailingOptions; }
            }

            public object this[string opt]
            {
                get { return this._getopt[opt]; }
            }

            public bool ContainsOption(string opt)
            {
                return this._getopt.HasOption(opt);
            }

            public string GetUsage()
            {
                return this._getopt.Usage();
            }
        }
        #endregion // Nested Types
    } // LORVIVIO.Editor.Controls.RsBasicConsoleApplication {Class}
} // LORVIVIO.Editor.Controls {Namespace}
