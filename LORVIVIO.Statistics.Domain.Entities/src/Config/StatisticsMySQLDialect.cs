using System.Data;
using System.Data.Common;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Dialect.Function;
using NHibernate.Dialect.Schema;

namespace LORVIVIO.Statistics.Domain.Config
{
    /// <summary>
    /// The MySQL dialect of the statistics database. The schema update reads the indexes of the
    /// existing tables from information_schema, as the driver's own index schema collection fails
    /// on MariaDB.
    /// </summary>
    public class StatisticsMySQLDialect : MySQL5Dialect
    {
        /// <summary>
        /// Registers TIMESTAMPDIFF in seconds between its two arguments, as the map export reports
        /// project it.
        /// </summary>
        public StatisticsMySQLDialect()
        {
            RegisterFunction("TIMESTAMPDIFF", new SQLFunctionTemplate(NHibernateUtil.Int32, "TIMESTAMPDIFF(SECOND, ?1, ?2)"));
        }

        public override IDataBaseSchema GetDataBaseSchema(DbConnection connection)
        {
            return new StatisticsDataBaseSchema(connection);
        }

        /// <summary>
        /// Database metadata with the index queries of the current database.
        /// </summary>
        private class StatisticsDataBaseSchema : MySQLDataBaseSchema
        {
            public StatisticsDataBaseSchema(DbConnection connection)
                : base(connection)
            {
            }

            public override DataTable GetIndexInfo(string catalog, string schemaPattern, string tableName)
            {
                return Query("SELECT DISTINCT INDEX_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table",
                    tableName, null);
            }

            public override DataTable GetIndexColumns(string catalog, string schemaPattern, string tableName, string indexName)
            {
                return Query("SELECT COLUMN_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table AND INDEX_NAME = @index ORDER BY SEQ_IN_INDEX",
                    tableName, indexName);
            }

            private DataTable Query(string sql, string tableName, string indexName)
            {
                using (DbCommand command = this.Connection.CreateCommand())
                {
                    command.CommandText = sql;
                    AddParameter(command, "@table", tableName);
                    if (indexName != null)
                    {
                        AddParameter(command, "@index", indexName);
                    }

                    DataTable table = new DataTable();
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                    return table;
                }
            }

            private static void AddParameter(DbCommand command, string name, string value)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
        }
    } // StatisticsMySQLDialect
} // LORVIVIO.Statistics.Domain.Config namespace
