/*
 * Keeps an in-memory map from names to the integer identity keys of a two-column lookup table
 * (key, Name), so that other tables can store the key instead of the name.
 * CreateAndCacheDBColumnHeaders must run before InsertRow. It loads the existing rows, inserts any
 * names not yet present, and reloads so the new identities are known. InsertRow then resolves
 * "name + metric name" through LookUpValue and writes the key and the value through a
 * caller-prepared insert command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;
using P4API;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Base.Editor;
using LORVIVIO.Base.Configuration.Reports;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// DB table with a primary key that is a look up value used in other 
    /// table references.
    /// </summary>
    internal class SmokeTestDBLookUpTable : SmokeTestDBTable
    {
        #region Properties
        /// <summary>
        /// Name of lookup column.
        /// </summary>
        public String LookUpColumn
        {
            // Also names the identity column made by CreateTable and the "@" parameter that
            // InsertRow fills on the caller's command.
            get;
            set;
        }
        #endregion // Properties

        #region Member Data
        /// <summary>
        /// Name to primary key value look up dictionary.
        /// </summary>
        public IDictionary<String, int> LookUpTable = new Dictionary<String, int>();
        #endregion // Member Data

        #region Public Methods
        public SmokeTestDBLookUpTable(String tableName, String lookUpColumn)
            : base(tableName)
        {
            this.LookUpColumn = lookUpColumn;
        }

        /// <summary>
        /// An overload of the base CreateTable that supplies the fixed layout CacheTable relies on:
        /// column 0 is the int key and column 1 is the name. IDENTITY(1,1) numbers rows from 1.
        /// Returns false on a SqlException.
        /// </summary>
        public Boolean CreateTable(SqlConnection sqlConnection, IUniversalLog log)
        {
            log.WarningCtx(LOG_CTX, "{0} table NOT found.  Must create...", TableName);
            IList<String> columnDescs = new List<String>();
            columnDescs.Add(String.Format("{0} int NOT NULL PRIMARY KEY IDENTITY(1,1)", this.LookUpColumn));
            columnDescs.Add("Name varchar(200) NOT NULL");
            return (CreateTable(sqlConnection, log, columnDescs));
        }

        /// <summary>
        /// Logs an error and returns -1 when the key is not cached. A table made by CreateTable
        /// starts its keys at 1, so -1 matches no row there.
        /// </summary>
        public int LookUpValue(String key, IUniversalLog log)
        {
            if (this.LookUpTable.ContainsKey(key))
                return (this.LookUpTable[key]);

            log.ErrorCtx(LOG_CTX, "LookUpValue({0}) NOT found", key);
            return (-1);
        }

        /// <summary>
        /// Requires at least one entry in columnNames, because CacheTable reads columnNames[0]. One
        /// command object is reused, and its parameters are cleared for each name.
        /// </summary>
        public void CreateAndCacheDBColumnHeaders(SqlConnection sqlConnection, IUniversalLog log, String[] columnNames)
        {
            this.CacheTable(sqlConnection, log, columnNames);

            int nNewRows = 0;
            String inserts = "(Name)";
            String valueSubstitutes = "(@Name)";
            String strCommand = String.Format("INSERT INTO {0} {1} VALUES {2};", TableName, inserts, valueSubstitutes);
            SqlCommand insertQueryCommand = new SqlCommand(strCommand, sqlConnection);

            foreach (String metric in columnNames)
            {
                if (false == this.LookUpTable.ContainsKey(metric))
                {
                    insertQueryCommand.Parameters.Clear();
                    insertQueryCommand.Parameters.Add(new SqlParameter("@Name", metric));
                    SmokeTestDBTable.LogSQL(log, insertQueryCommand);
                    insertQueryCommand.ExecuteNonQuery();

                    nNewRows++;
                }
            }

            // Reloads only when something was inserted. The cache is cleared first because
            // CacheTable skips reloading if columnNames[0] is cached already.
            if (nNewRows > 0)
            {
                this.LookUpTable.Clear();
                CacheTable(sqlConnection, log, columnNames);
            }
        }

        protected void Dump(IUniversalLog log)
        {
            foreach (String s in this.LookUpTable.Keys)
            {
                log.MessageCtx(LOG_CTX, "cached: {0} {1}", s, this.LookUpTable[s]);
            }
        }

        /// <summary>
        /// Skips the query entirely when columnNames[0] is already a key, so a cache holding that
        /// name is treated as complete. Rows are read by position, and a name seen twice keeps its
        /// first id.
        /// </summary>
        protected void CacheTable(SqlConnection sqlConnection, IUniversalLog log, String[] columnNames)
        {
            if (false == this.LookUpTable.ContainsKey(columnNames[0]))
            {
                log.DebugCtx(LOG_CTX, "caching {0}", this.TableName);
                String strGetAllRows = String.Format("SELECT * FROM {0}", this.TableName);
                SqlCommand getAllRowsCommand = new SqlCommand(strGetAllRows, sqlConnection);
                SqlDataReader reader = getAllRowsCommand.ExecuteReader();
                SmokeTestDBTable.LogSQL(log, getAllRowsCommand);
                while (reader.Read())
                {
                    int id = reader.GetInt32(0);
                    String name = reader.GetString(1);
                    if (false == this.LookUpTable.ContainsKey(name))
                    {
                        this.LookUpTable.Add(name, id);
                    }
                }
                // Closing the reader frees the connection for the next command. Without MARS, SQL
                // Server allows one open reader per connection.
                reader.Close();
            }
        }

        /// <summary>
        /// Insert a database table row using a SQL command, with the metric attached.
        /// </summary>
        /// <param name="insertQueryCommand"></param>
        /// <param name="name"></param>
        /// <param name="metric"></param>
        public void InsertRow(SqlCommand insertQueryCommand, IUniversalLog log, String name, DBFloatData metric)
        {
            // The key is concatenated without a separator, so name "Frame" with metric "Time"
            // looks up "FrameTime". That string must have been passed to
            // CreateAndCacheDBColumnHeaders earlier.
            String key = String.Format("{0}{1}", name, metric.Name);
            // The command must already hold parameters named "@" + LookUpColumn and "@" +
            // metric.DBColumn, because the named indexer throws if either is missing. A missed
            // lookup writes -1.
            insertQueryCommand.Parameters["@" + LookUpColumn].Value = this.LookUpValue(key, log);
            insertQueryCommand.Parameters["@" + metric.DBColumn].Value = metric.Value;
            SmokeTestDBTable.LogSQL(log, insertQueryCommand);
            insertQueryCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Insert a database table row using a SQL command, with the metric attached.
        /// </summary>
        /// <param name="insertQueryCommand"></param>
        /// <param name="name"></param>
        /// <param name="metric"></param>
        public void InsertRow(SqlCommand insertQueryCommand, IUniversalLog log, String name, DBBigIntData metric)
        {
            String key = String.Format("{0}{1}", name, metric.Name);
            insertQueryCommand.Parameters["@" + LookUpColumn].Value = this.LookUpValue(key, log);

            // Stored as a 64-bit long, matching SQL bigint.
            insertQueryCommand.Parameters["@" + metric.DBColumn].Value = (long)metric.Value;
            SmokeTestDBTable.LogSQL(log, insertQueryCommand);
            insertQueryCommand.ExecuteNonQuery();
        }
        #endregion // Public Methods
    }
}
