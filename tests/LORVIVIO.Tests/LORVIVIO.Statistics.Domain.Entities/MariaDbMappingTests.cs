/*
 * Runs the mappings against a real MariaDB server. The constructor creates a uniquely named
 * database, and Dispose drops it. Because xUnit builds a new instance for each test, every test
 * gets a fresh database. The test exports the schema into it, saves entities in one session, and
 * loads them in a second session, so the read goes to the database rather than the first session's
 * cache.
 */
using System;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;
using MySql.Data.MySqlClient;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.NHibernate;
using ClipDictionaryCategory = LORVIVIO.Model.Common.Animation.ClipDictionaryCategory;
using Xunit;

namespace LORVIVIO.Tests.StatisticsDomainEntities
{
    /// <summary>
    /// The entity mappings on MariaDB (127.0.0.1:3306, as .ci/run starts it), in a database of
    /// the test's own that is dropped afterwards.
    /// </summary>
    public class MariaDbMappingTests : IDisposable
    {
        private const string AdminConnection = "Server=127.0.0.1;Port=3306;Uid=lorvivio;Pwd=lorvivio;SslMode=None;AutoEnlist=false";

        /// <summary>
        /// "N" formatting gives 32 hex digits without dashes. The first 12 of them make the name
        /// unique per instance while keeping it a plain identifier.
        /// </summary>
        private readonly string _database = "lorvivio_stats_entities_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public MariaDbMappingTests()
        {
            // The database name is concatenated unquoted, which works only because it contains
            // just letters, digits and underscores.
            Execute("CREATE DATABASE " + _database);
        }

        public void Dispose()
        {
            Execute("DROP DATABASE IF EXISTS " + _database);
        }

        [Fact]
        public void SchemaIsCreatedAndEntitiesAreStoredAndLoaded()
        {
            global::NHibernate.Cfg.Configuration configuration = new global::NHibernate.Cfg.Configuration();
            configuration.DataBaseIntegration(db =>
            {
                db.Dialect<MySQL5Dialect>();
                db.Driver<MySqlDataDriver>();
                // Unlike the admin connection used by Execute, NHibernate's connection names the
                // test's own database.
                db.ConnectionString = AdminConnection + ";Database=" + _database;
            });
            // Plain ADO.NET transactions: under Mono a net.tcp host or client elsewhere in the run can
            // leave an ambient System.Transactions transaction on this thread.
            configuration.SetProperty(global::NHibernate.Cfg.Environment.TransactionStrategy,
                typeof(global::NHibernate.Transaction.AdoNetTransactionFactory).AssemblyQualifiedName);
            configuration.AddMapping(StatisticsMappings.Compile());
            // Create(false, true) does not echo the script but executes it against the database.
            new SchemaExport(configuration).Create(false, true);

            using (ISessionFactory factory = configuration.BuildSessionFactory())
            {
                long id;
                using (ISession session = factory.OpenSession())
                using (ITransaction transaction = session.BeginTransaction())
                {
                    // The category is saved before the dictionary that refers to it.
                    EnumReference<ClipDictionaryCategory> category = new EnumReference<ClipDictionaryCategory>() { Value = default(ClipDictionaryCategory), Name = "first" };
                    session.Save(category);
                    // Save returns the generated identifier as an object; it is a long, matching
                    // the BIGINT auto-increment key.
                    id = (long)session.Save(new ClipDictionary() { Name = "clips", Identifier = "0x1", ModifiedOn = new DateTime(2013, 1, 2), Category = category });
                    session.Save(new FragmentArchetype() { Name = "frag", Identifier = "0x2", ModifiedOn = new DateTime(2013, 1, 2) });
                    session.Save(new Character() { Name = "player", Identifier = "0x3", ModifiedOn = new DateTime(2013, 1, 2), Category = "Ped" });
                    transaction.Commit();
                }

                // A new session, so Get must load from the database.
                using (ISession session = factory.OpenSession())
                {
                    ClipDictionary loaded = session.Get<ClipDictionary>(id);
                    Assert.Equal("clips", loaded.Name);
                    Assert.Equal(new DateTime(2013, 1, 2), loaded.ModifiedOn);
                    Assert.Equal("first", loaded.Category.Name);
                    // A polymorphic query over Archetype returns only the fragment archetype. The
                    // clip dictionary and the character are not archetypes.
                    Assert.IsType<FragmentArchetype>(Assert.Single(session.QueryOver<Archetype>().List()));
                    Assert.Equal("Ped", Assert.Single(session.QueryOver<Character>().List()).Category);
                }
            }
        }

        /// <summary>
        /// Opens a short-lived admin connection without a database, so it can create and drop the
        /// test database.
        /// </summary>
        private static void Execute(string sql)
        {
            using (MySqlConnection connection = new MySqlConnection(AdminConnection))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
