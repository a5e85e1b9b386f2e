using System;
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Services.Persistence.Migrations
{
    /// <summary>
    /// Migration runner that migrates the schema to the version specified by the
    /// caller (or the latest if not version number is specified).
    /// </summary>
    /// <typeparam name="Migrator">The FluentMigrator processor for the database type.</typeparam>
    public class DatabaseMigrator<Migrator> where Migrator : IMigrationProcessor
    {
        #region Constatnts
        /// <summary>
        /// Context string used for the profile entry around each migration run.
        /// </summary>
        private const string LogCtx = "Database Migrator";

        /// <summary>
        /// FluentMigrator's id of the database type, which names its processor class
        /// (MySql5Processor, SQLiteProcessor); it selects the processor and SQL generator.
        /// </summary>
        private static readonly string ProcessorId = typeof(Migrator).Name.Replace("Processor", String.Empty);
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// The database connection string we are going to build
        /// </summary>
        private readonly string _connectionString;

        private readonly ILog _log;

        /// <summary>
        /// The assembly that contains the migrations we want to run.
        /// </summary>
        private readonly Assembly _migrationAssembly;

        /// <summary>
        /// The namespace we will extract the migrations from.
        /// </summary>
        private readonly string _migrationNamespace;
        #endregion // Member Data

        #region Controller
        /// <summary>
        /// Initialises a new instance of the <see cref="DatabaseMigrator{Migrator}"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string to use for the migration.</param>
        /// <param name="migrationAssembly">The assembly that contains the migrations.</param>
        /// <param name="migrationNamespace">The namespace that the migrations are located under.</param>
        /// <param name="log">The log to send messages to.</param>
        public DatabaseMigrator(string connectionString, Assembly migrationAssembly, string migrationNamespace, ILog log)
        {
            this._connectionString = connectionString;
            this._log = log;
            this._migrationAssembly = migrationAssembly;
            this._migrationNamespace = migrationNamespace;
        }
        #endregion // Controller

        /// <summary>
        /// Creates an instance of the fluent migration runner and calls the action passed
        /// to it with the instance.  This allows the caller to specify the exact behaviour
        /// the migration runner should perform.
        /// </summary>
        /// <param name="runnerAction">The runner action to use for the migration runner.</param>
        /// <param name="previewOnly">Whether the migration should only be previewed.</param>
        public void Migrate(Action<IMigrationRunner> runnerAction, bool previewOnly = false)
        {
            // ProviderSwitches is left unset. previewOnly is passed straight through to the
            // processor.
            MigrationOptions options = new MigrationOptions()
            {
                PreviewOnly = previewOnly,
                Timeout = 0
            };

            // A new service provider, and with it a new processor and runner, for each Migrate
            // call; nothing is reused between calls. ProcessorId picks the processor of type Migrator.
            using (ServiceProvider services = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(builder => builder.AddMySql5().AddSQLite()
                    .WithGlobalConnectionString(this._connectionString)
                    .ScanIn(this._migrationAssembly).For.Migrations())
                .Configure<SelectingProcessorAccessorOptions>(selection => selection.ProcessorId = ProcessorId)
                .Configure<ProcessorOptions>(processorOptions =>
                {
                    processorOptions.PreviewOnly = options.PreviewOnly;
                    processorOptions.Timeout = TimeSpan.FromSeconds(options.Timeout ?? 0);
                })
                // NestedNamespaces is true, so migrations in sub-namespaces of _migrationNamespace
                // are included. Migrations elsewhere in the assembly are ignored.
                .Configure<TypeFilterOptions>(filter =>
                {
                    filter.Namespace = this._migrationNamespace;
                    filter.NestedNamespaces = true;
                })
                // Migration output is written to the supplied log as plain messages.
                .AddLogging(logging => logging.AddProvider(new LogProvider(this._log)))
                .BuildServiceProvider(false))
            using (IServiceScope scope = services.CreateScope())
            {
                IMigrationRunner runner = scope.ServiceProvider.GetRequiredService<IMigrationRunner>();

                using (new ProfileContext(this._log, LogCtx, "Running migration action."))
                {
                    // The caller's action decides what runs, such as up, down or a target version.
                    // This method only supplies the runner.
                    runnerAction.Invoke(runner);
                }
            }
        }

        #region Private Classes
        /// <summary>
        ///  Migrations options class.
        /// </summary>
        private class MigrationOptions : IMigrationProcessorOptions
        {
            public bool PreviewOnly { get; set; }

            public int? Timeout { get; set; }

            public string ProviderSwitches { get; set; }
        }

        /// <summary>
        /// Logger that writes FluentMigrator's output to the migrator's log as plain messages.
        /// </summary>
        private class LogProvider : ILoggerProvider, ILogger
        {
            private readonly ILog _log;

            public LogProvider(ILog log)
            {
                this._log = log;
            }

            public ILogger CreateLogger(string categoryName)
            {
                return this;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel)
            {
                return logLevel >= Microsoft.Extensions.Logging.LogLevel.Information;
            }

            public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (this.IsEnabled(logLevel))
                {
                    this._log.Message(LORVIVIO.Base.Logging.Log.EscapeMessage(formatter(state, exception)));
                }
            }

            public void Dispose()
            {
            }
        }
        #endregion // Private Classes
    }

} // LORVIVIO.Services.Persistence.Migrations namespace
