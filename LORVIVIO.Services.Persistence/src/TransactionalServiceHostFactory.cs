using System;
using System.Diagnostics;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using FluentMigrator;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Processors;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Event;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;
using NHibernate.Dialect;
using NHibernate.Driver;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Persistence.Exceptions;
using LORVIVIO.Services.Persistence.Listeners;
using LORVIVIO.Services.Persistence.Migrations;
using LORVIVIO.Services.Persistence.Transactions;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Service host factory that ensures the configuration passed to it
    /// contains everything it is going to need before trying to create the host
    /// and checks the database against the migration scripts.
    /// </summary>
    public abstract class TransactionalServiceHostFactory<ServerConfig, MigratorFactory, DbDriver, DbDialect> : ConfigServiceHostFactory<ServerConfig>
        where ServerConfig : IDatabaseServer
        where MigratorFactory : IMigrationProcessor
        where DbDriver : IDriver
        where DbDialect : Dialect
    {
        #region Member Data 
        // Session factory, can only get created once and used for all connections.
        private readonly ISessionFactory _sessionFactory;

        /// <summary>
        /// Wraps _sessionFactory together with the server's ReadOnly flag, so on a read-only server
        /// every session is forced read-only.
        /// </summary>
        private readonly ITransactionManagerFactory _transactionManagerFactory;

        #endregion //  Member Data

        #region Properties
        /// <summary>
        /// The assembly that contains the NHibernate mapping classes.
        /// </summary>
        protected abstract Assembly MappingsAssembly { get; }

        /// <summary>
        /// Assembly containing the migration scripts the service should use.
        /// </summary>
        protected abstract Assembly MigrationsAssembly { get; }

        /// <summary>
        /// The namespace that the service should use to find migration files.
        /// </summary>
        protected abstract String MigrationsNamespace { get; }
        #endregion // Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalServiceHostFactory{ServerConfig, MigratorFactory, DbDriver, DbDialect}"/> class.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        /// <param name="wipeDatabase">Whether the database should be migrated down before being migrated up.</param>
        protected TransactionalServiceHostFactory(ServerConfig server, Boolean wipeDatabase)
            : base(server)
        {
            // Wiping migrates down to version 0 and removes every applied migration. It is refused
            // unless a debugger is attached, so configuration alone cannot drop the schema.
            if (wipeDatabase && !Debugger.IsAttached)
            {
                throw (new ArgumentException("Failsafe!  Only possible to wipe databases when attached with a debugger."));
            };

            // Both wipe checks run before any migration, so a rejected wipe leaves the database
            // untouched.
            if (wipeDatabase && server.ReadOnly)
            {
                throw (new ArgumentException("Unable to wipe a read-only database."));
            }

            // Migrations run before the NHibernate configuration is built. The schema check below
            // therefore compares the mappings against the already upgraded database.
            using (ProfileContext ctx = new ProfileContext(this.Log, "Running fluent migrations."))
            {
                this.Log.Message("Using {0},{1} as the source for migrations.", MigrationsNamespace, MigrationsAssembly.FullName);
                DatabaseMigrator<MigratorFactory> migrator = new DatabaseMigrator<MigratorFactory>(server.ConnectionString, MigrationsAssembly, MigrationsNamespace, this.Log);

                if (wipeDatabase)
                {
                    // Rolls back every migration; the MigrateUp below then rebuilds the schema
                    // from empty.
                    migrator.Migrate(runner => runner.MigrateDown(0), false);
                }

                // previewOnly is false, so the changes are applied rather than only announced.
                // This brings the schema to the latest migration.
                migrator.Migrate(runner => runner.MigrateUp(), false);
            }

            this.Log.Profile("Creating NHibernate configuration object.");
            NHibernate.Cfg.Configuration configuration = CreateNHibernateConfiguration(server);
            this.Log.ProfileEnd();

            // Get the list of mappings from the service dll, this must be done before we try to sync
            // the database with the mappings as it will try to validate for all mappings.
            using (ProfileContext ctx = new ProfileContext(this.Log, "Validating migrations against NHibernate schema."))
            {
                // With doUpdate false, SchemaUpdate only produces the DDL that would make the
                // database match the mappings; it does not run it. Each script line goes to
                // SchemaUpdateScriptAction and is logged as an error.
                SchemaUpdate update = new SchemaUpdate(configuration);
                update.Execute(SchemaUpdateScriptAction, false);

                // Any pending DDL line counts as an error. A single mismatch between the
                // migrations and the mappings therefore stops startup before the session factory
                // is built.
                if (this.Log.HasErrors)
                {
                    throw new Exceptions.SchemaValidationException("Schema validation generated errors.  Unable to continue.");
                }
            }

            using (new ProfileContext(this.Log, "Creating transaction manager factory."))
            {
                // Built only after validation passes. A session factory is thread-safe, so this
                // one instance serves every connection.
                this._sessionFactory = configuration.BuildSessionFactory();
                this._transactionManagerFactory = new TransactionManagerFactory(_sessionFactory, server.ReadOnly);
            }
        }
        
        /// <summary>
        /// Gets the name of the connection string.
        /// </summary>
        protected virtual String ConnectionStringName
        {
            get { return "NHibernate4.0"; }
        }

        /// <summary>
        /// Gets a reference to the session factory.
        /// </summary>
        public ISessionFactory SessionFactory
        {
            get { return this._sessionFactory; }
        }

        /// <summary>
        /// Creates the nhibernate configuration based on the connection string
        /// provided and settings in the config file.
        /// </summary>
        /// <param name="server">The database server configuration to use.</param>
        /// <returns>Generated nhibernate configuration.</returns>
        private NHibernate.Cfg.Configuration CreateNHibernateConfiguration(IDatabaseServer server)
        {
            NHibernate.Cfg.Configuration configuration = new NHibernate.Cfg.Configuration();
            configuration.DataBaseIntegration(db =>
            {
                // Setup the connection for the configuration.
                db.Driver<DbDriver>();
                // Driver and dialect come from the generic arguments, so each subclass fixes the
                // database type.
                db.Dialect<DbDialect>();
                db.ConnectionString = server.ConnectionString;
                db.ConnectionStringName = this.ConnectionStringName;
                // NHibernate takes the timeout in whole seconds as a byte; longer ones are capped.
                db.Timeout = (byte)Math.Min(server.CommandTimeout, Byte.MaxValue);
                // Formatted SQL and SQL comments are produced only when the server runs in debug
                // mode.
                db.LogFormattedSql = server.DebugMode;
                db.AutoCommentSql = server.DebugMode;
            });

            // Setup the nhibnerate configuration listener for transaction events.
            HbmMapping mappings = this.GetNHibernateMappings();
            configuration.AddMapping(mappings);

            AuditEventListener listener = new AuditEventListener();
            // One listener instance handles both events. It stamps the entity state before
            // NHibernate writes the row.
            configuration.SetListener(ListenerType.PreInsert, listener);
            configuration.SetListener(ListenerType.PreUpdate, listener);

            return configuration;
        }

        public System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType)
        {
            return this.CreateServiceHost(serviceType, null);
        }

        /// <summary>
        /// Creates a transactional service host, so that every call of the service gets its
        /// transaction manager (and session) from this factory's session factory.
        /// </summary>
        /// <param name="serviceType">A Type object representing the service type to be instantiated.</param>
        /// <param name="baseAddresses">Base addresses (unused: the endpoints come from the server configuration).</param>
        /// <returns>A new TransactionalServiceHost created for the configuration.</returns>
        protected override System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            this.Log.Message("Creating new instance of the '{0}' service for the '{1}' server.", serviceType.Name, this.Server.Name);
            TransactionalServiceHost serviceHost = new TransactionalServiceHost(this.Server, this._transactionManagerFactory, serviceType);
            serviceHost.Opening += ServiceHost_Opening;
            serviceHost.Closing += ServiceHost_Closing;
            return serviceHost;
        }

        /// <summary>
        /// Loads the nhibernate mappings within the service assembly.
        /// </summary>
        /// <returns>The nhibnerate mapping schema.</returns>
        private HbmMapping GetNHibernateMappings()
        {
            this.Log.Message("Using {0} as the source for the nhibernate mapping files.", MappingsAssembly.FullName);
            ModelMapper mapper = new ModelMapper();

            // Only exported types are scanned, so a mapping class that is not public is not picked
            // up.
            mapper.AddMappings(this.MappingsAssembly.GetExportedTypes());
            // Only entities whose mapping class was added above are compiled into the schema.
            return mapper.CompileMappingForAllExplicitlyAddedEntities();
        }

        /// <summary>
        /// Logging action that handles schema update script actions.
        /// </summary>
        /// <param name="line">Contents of the log entry to output to the logs.</param>
        private void SchemaUpdateScriptAction(String line)
        {
            // Every line from SchemaUpdate is logged as an error under the "Schema Validation"
            // context; this is what makes HasErrors true.
            Log.ErrorCtx("Schema Validation", line);
        }
    }
}
