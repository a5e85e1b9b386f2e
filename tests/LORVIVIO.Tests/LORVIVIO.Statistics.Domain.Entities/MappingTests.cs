/*
 * Builds the NHibernate configuration from StatisticsMappings.Compile with the MySQL5 dialect and
 * inspects the generated schema script as text, without a database. It checks table names, column
 * types, a foreign key and the quoting of a reserved word.
 */
using System.Linq;
using NHibernate.Cfg;
using NHibernate.Dialect;
using LORVIVIO.Statistics.Domain.NHibernate;
using Xunit;

namespace LORVIVIO.Tests.StatisticsDomainEntities
{
    /// <summary>
    /// The schema that the entity mappings give on the statistics database (MySQL).
    /// </summary>
    public class MappingTests
    {
        [Fact]
        public void MappingsGiveOneTablePerAssetAndOneForAllArchetypes()
        {
            global::NHibernate.Cfg.Configuration configuration = new global::NHibernate.Cfg.Configuration();
            configuration.DataBaseIntegration(db =>
            {
                db.Dialect<MySQL5Dialect>();
                // With keyword auto-import off, NHibernate does not open a connection to read
                // reserved words, so no database is needed.
                db.KeywordsAutoImport = Hbm2DDLKeyWords.None;
            });
            configuration.AddMapping(StatisticsMappings.Compile());

            string[] script = configuration.GenerateSchemaCreationScript(new MySQL5Dialect());

            // Single requires exactly one create statement for Level.
            string level = script.Single(line => line.StartsWith("create table `Level` "));
            Assert.Contains("LevelIdx INTEGER", level);
            Assert.Contains("Id BIGINT NOT NULL AUTO_INCREMENT", level);
            string archetype = script.Single(line => line.StartsWith("create table `Archetype` "));
            // The one-character Type column is a discriminator: all archetype kinds share the
            // Archetype table, so no DrawableArchetype table may appear.
            Assert.Contains("Type VARCHAR(1) not null", archetype);
            Assert.DoesNotContain(script, line => line.Contains("DrawableArchetype`"));
            Assert.Contains(script, line => line.Contains("alter table `ClipDictionary`") &&
                line.Contains("foreign key (CategoryId) references `ClipDictionaryCategory` (Id)"));
            // Character is an SQL keyword: a table of that name must be quoted.
            Assert.Contains(script, line => line.StartsWith("create table `Character` "));
        }
    }
}
