using System;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Pipeline.Automation.Database.Domain.Mappings;

namespace LORVIVIO.Pipeline.Automation.Database.Domain.Config
{
    /// <summary>
    /// NHibernate configuration of the job database: a MySQL (or MariaDB) database named by the
    /// connection string of the service host's server, with the job database mappings. Missing
    /// tables and columns are created.
    /// </summary>
    public class DomainConfig : IDomainConfig
    {
        #region Properties
        public NHibernate.Cfg.Configuration NHibernateConfig { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; from the service host's server.
        /// </summary>
        public DomainConfig(IServiceHostConfig config)
        {
            IServer server = config as IServer;
            if (server == null || String.IsNullOrEmpty(server.ConnectionString))
                throw new ArgumentException("The service host configuration names no job database.", "config");

            NHibernate.Cfg.Configuration cfg = new NHibernate.Cfg.Configuration();
            cfg.DataBaseIntegration(db =>
            {
                db.Dialect<MySQL5Dialect>();
                db.Driver<MySqlDataDriver>();
                db.ConnectionString = server.ConnectionString;
                db.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
            });
            // Sessions use plain ADO.NET transactions and take no part in ambient System.Transactions.
            cfg.SetProperty(NHibernate.Cfg.Environment.TransactionStrategy,
                typeof(NHibernate.Transaction.AdoNetTransactionFactory).AssemblyQualifiedName);

            ModelMapper mapper = new ModelMapper();
            mapper.AddMappings(typeof(JobModelMap).Assembly.GetExportedTypes());
            cfg.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());

            new SchemaUpdate(cfg).Execute(false, true);
            this.NHibernateConfig = cfg;
        }
        #endregion // Constructor(s)
    } // DomainConfig
} // LORVIVIO.Pipeline.Automation.Database.Domain.Config
