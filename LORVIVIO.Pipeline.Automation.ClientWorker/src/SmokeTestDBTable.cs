/*
 * Wraps one SQL Server table by name and builds its SQL at run time. CreateTable assembles a
 * CREATE TABLE from column descriptions, DumpToDB turns a parameter list into an INSERT that
 * returns the new identity, and Exists and GetNumberRows query the table. Except in Exists, the
 * table name goes straight into the SQL text, while values travel as SqlParameters. LogSQL and
 * ToReadableString give optional statement logging to this class and SmokeTestDBLookUpTable.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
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
using LORVIVIO.Configuration;
using LORVIVIO.UniversalLog.Util;
using LORVIVIO.Platform;
using LORVIVIO.Pipeline.Content;
using System.Net.Mail;
using LORVIVIO.Configuration.Automation;
using LORVIVIO.Interop.Microsoft.Windows;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    /// <summary>
    /// DB table wrapper type
    /// </summary>
    internal class SmokeTestDBTable
    {
        #region Constants
        /// <summary>
        /// Context string for the log lines written by this class and its subclass.
        /// </summary>
        protected static readonly String LOG_CTX = "Smoke Test DB Table";

        /// <summary>
        /// Dumping all SQL commands to the logger?
        /// </summary>
        protected static readonly Boolean DumpAllSQL = false;
        #endregion // Constants

        #region Member Data
        /// <summary>
        /// Placed unquoted into generated SQL, so it must be a valid table identifier.
        /// </summary>
        public String TableName;
        #endregion // Member Data

        #region Public Methods
        /// <summary>
        /// Specifify a table name - for reference as a DB Table.
        /// </summary>
        /// <param name="tableName"></param>
        public SmokeTestDBTable(String tableName)
        {
            this.TableName = tableName;
        }

        /// <summary>
        /// Each description becomes one line ending in " ,", so {"Id int", "Name varchar(200)"}
        /// gives "CREATE TABLE T\n(\nId int ,\nName varchar(200) ,\n);\n". The statement is logged
        /// regardless of DumpAllSQL, and only a SqlException is turned into false.
        /// </summary>
        public Boolean CreateTable(SqlConnection sqlConnection, IUniversalLog log, IList<String> columnDescs)
        {
            try
            {
                String strCommand = "CREATE TABLE " + this.TableName + "\n";
                strCommand += "(\n";
                {
                    foreach (String columnDesc in columnDescs)
                    {
                        String combinedDesc = String.Format("{0} ,\n", columnDesc);
                        strCommand += combinedDesc;
                    }
                }
                strCommand += ");\n";

                SqlCommand createTableCommand = new SqlCommand(strCommand, sqlConnection);
                log.MessageCtx(LOG_CTX, "SQL: {0}", ToReadableString(createTableCommand));
                createTableCommand.ExecuteNonQuery();
                return (true);
            }
            catch (SqlException ex)
            {
                log.ErrorCtx(LOG_CTX, "SQL fail: " + ex.Message);
                return (false);
            }
        }

        public int DumpToDB(SqlConnection sqlConnection, IList<SqlParameter> sqlParams, IUniversalLog log)
        {
            String[] keys = new String[sqlParams.Count];
            String[] vals = new String[sqlParams.Count];

            int i = 0;
            foreach (SqlParameter param in sqlParams)
            {
                keys[i] = param.ParameterName.Replace("@", "");
                vals[i] = param.ParameterName;
                i++;
            }

            String insertColumns = String.Format("({0})", String.Join(",", keys));
            String valueSubstitutes = String.Format("({0})", String.Join(",", vals));

            String strCommand = String.Format("INSERT INTO {0} {1} VALUES {2};SELECT CAST(scope_identity() AS int)", TableName, insertColumns.ToString(), valueSubstitutes.ToString());
            SqlCommand insertQueryCommand = new SqlCommand(strCommand, sqlConnection);
            // The caller's SqlParameter objects are added to the new command, so Add throws for a
            // parameter already owned by another command's collection.
            foreach (SqlParameter param in sqlParams)
            {
                insertQueryCommand.Parameters.Add(param);
            }

            SmokeTestDBTable.LogSQL(log, insertQueryCommand);
            // The cast needs an identity column. Without one, scope_identity is NULL,
            // ExecuteScalar yields DBNull, and DBNull cannot be unboxed to int.
            return (int)insertQueryCommand.ExecuteScalar();
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Debugging: Dump SQL commands and parameters if neccessary.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="sqlCommand"></param>
        protected static void LogSQL(IUniversalLog log, SqlCommand sqlCommand)
        {
            // DumpAllSQL is declared false, so as written these calls log nothing.
            if (SmokeTestDBTable.DumpAllSQL)
            {
                log.MessageCtx(LOG_CTX, "SQL: {0}", ToReadableString(sqlCommand));
            }
        }

        /// <summary>
        /// Quick, slow debug tool for dumping SQL commands into readable format.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        protected static String ToReadableString(SqlCommand command)
        {
            // Lists CommandText, then each parameter's name and value. A null value prints "NULL".
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(command.CommandText);
            if (command.Parameters.Count > 0)
            {
                builder.AppendLine("params:");
            }
            foreach (SqlParameter parameter in command.Parameters)
            {
                builder.AppendFormat("     Paramater {0}: {1}", parameter.ParameterName, (null == parameter.Value ? "NULL" : parameter.Value.ToString())).AppendLine();
            }
            return builder.ToString();
        }
        #endregion // Protected Methods

        #region General Public
        /// <summary>
        /// Table exists?
        /// </summary>
        /// <param name="sqlConnection"></param>
        /// <returns></returns>
        public Boolean Exists(SqlConnection sqlConnection, IUniversalLog log)
        {
            // object_id returns NULL for an unknown name, so the reader has a row only when an
            // object of that name exists. A null TableName is sent as an empty string, which gives
            // false.
            String strCheckDB = "SELECT 1 as IsExists FROM dbo.sysobjects where id = object_id(@TableName)";
            SqlCommand checkDBCommand = new SqlCommand(strCheckDB, sqlConnection);
            checkDBCommand.Parameters.AddWithValue("@TableName", this.TableName ?? String.Empty);
            SmokeTestDBTable.LogSQL(log, checkDBCommand);
            SqlDataReader result = checkDBCommand.ExecuteReader();

            // HasRows is read before Close, because the reader cannot be queried after it is
            // closed.
            Boolean bHasRows = result.HasRows;
            result.Close();

            return (bHasRows);
        }

        /// <summary>
        /// Return the number of rows in a table
        /// </summary>
        /// <param name="sqlConnection"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public int GetNumberRows(SqlConnection sqlConnection, String tableName, IUniversalLog log)
        {
            // Counts by reading every row on the client, so the cost grows with table size. It
            // queries the tableName argument, not the TableName field.
            String strCheckDB = String.Format("SELECT * FROM {0}", tableName);
            SqlCommand checkDBCommand = new SqlCommand(strCheckDB, sqlConnection);
            SmokeTestDBTable.LogSQL(log, checkDBCommand);
            SqlDataReader result = checkDBCommand.ExecuteReader();

            int nReturn = 0;
            while (result.Read())
            {
                nReturn++;
            }
            result.Close();

            return (nReturn);
        }
        #endregion // General Public
    }
}
