using FluentMigrator.Runner.Processors.SQLite;
using NHibernate.Dialect;
using NHibernate.Driver;
using LORVIVIO.Services.Configuration;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Service host factory that creates the service host against a SQLite database.
    /// </summary>
    public abstract class SQLiteServiceHostFactory<ServerConfig>
        : TransactionalServiceHostFactory<ServerConfig, SQLiteProcessor, SQLite20Driver, SQLiteDialect>
        where ServerConfig : IDatabaseServer
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteServiceHostFactory{ServerConfig}"/> class.
        /// </summary>
        /// <param name="server">The server configuration.</param>
        /// <param name="wipeDatabase">Whether the database should be wiped first.</param>
        public SQLiteServiceHostFactory(ServerConfig server, bool wipeDatabase)
            : base(server, wipeDatabase)
        {
        }
    } // SQLiteServiceHostFactory
} // LORVIVIO.Services.Persistence namespace
