using FluentMigrator.Runner.Processors.MySql;
using NHibernate.Dialect;
using NHibernate.Driver;
using LORVIVIO.Services.Configuration;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Service host factory that ensures the configuration passed to it
    /// contains a connection string for a MySQL database before attempting
    /// to create the service host.
    /// </summary>
    public abstract class MySQLServiceHostFactory<ServerConfig> 
        : TransactionalServiceHostFactory<ServerConfig, MySql5Processor, MySqlDataDriver, MySQL5Dialect>
        where ServerConfig : IDatabaseServer
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="MySQLServiceHostFactory{ServerConfig}"/> class.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        /// <param name="wipeDatabase">Whether the database should be wiped first.</param>
        public MySQLServiceHostFactory(ServerConfig server, bool wipeDatabase)
            : base(server, wipeDatabase)
        {
        }
    } // MySQLServiceHostFactory
} // LORVIVIO.Services.Persistence namespace
