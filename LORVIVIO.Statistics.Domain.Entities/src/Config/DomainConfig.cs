using System;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Domain.NHibernate;

namespace LORVIVIO.Statistics.Domain.Config
{
    /// <summary>
    /// The server's MySQL database, mapped with the statistics mappings. Tables that are missing
    /// are created when the session factory is built.
    /// </summary>
    public class DomainConfig : IDomainConfig
    {
        #region Properties
        public ISessionFactory SessionFactory { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public DomainConfig(IServer server)
        {
            global::NHibernate.Cfg.Configuration configuration = new global::NHibernate.Cfg.Configuration();
            configuration.DataBaseIntegration(db =>
            {
                db.Dialect<StatisticsMySQLDialect>();
                db.Driver<MySqlDataDriver>();
                db.ConnectionString = String.Format("Server={0};Database={1};Uid={2};Pwd={3};SslMode=None;AutoEnlist=false",
                    server.DatabaseLocation, server.DatabaseName, server.DatabaseUsername, server.DatabasePassword);
            });
            // Plain ADO.NET transactions, so a System.Transactions scope left on the thread is not joined.
            configuration.SetProperty(global::NHibernate.Cfg.Environment.TransactionStrategy,
                typeof(global::NHibernate.Transaction.AdoNetTransactionFactory).AssemblyQualifiedName);
            configuration.AddMapping(StatisticsMappings.Compile());
            if (!server.ReadOnly)
            {
                new SchemaUpdate(configuration).Execute(false, true);
            }

            this.SessionFactory = configuration.BuildSessionFactory();
            if (!server.ReadOnly)
            {
                EnumTables.Fill(this.SessionFactory);
                TableAliases.Create(this.SessionFactory);
            }
        }
        #endregion // Constructor(s)
    } // DomainConfig
} // LORVIVIO.Statistics.Domain.Config namespace
