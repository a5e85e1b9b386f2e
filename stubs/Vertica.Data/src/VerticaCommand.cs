// Stands in for Vertica.Data.VerticaClient.VerticaCommand and VerticaParameter of Vertica's
// ADO.NET driver: a SQL command with @name parameters, run through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace Vertica.Data.VerticaClient
{
    /// <summary>
    /// A named parameter value of a command; the query text names it with an @ prefix.
    /// </summary>
    public class VerticaParameter
    {
        public VerticaParameter()
        {
        }

        public VerticaParameter(String parameterName, Object value)
        {
            this.ParameterName = parameterName;
            this.Value = value;
        }

        public String ParameterName { get; set; }

        public Object Value { get; set; }
    }

    /// <summary>
    /// The parameters of a command.
    /// </summary>
    public class VerticaParameterCollection : List<VerticaParameter>
    {
        public new VerticaParameter Add(VerticaParameter parameter)
        {
            base.Add(parameter);
            return parameter;
        }
    }

    /// <summary>
    /// A SQL command on a connection.
    /// </summary>
    public class VerticaCommand : IDisposable
    {
        public VerticaCommand()
        {
            this.Parameters = new VerticaParameterCollection();
        }

        public String CommandText { get; set; }

        public VerticaConnection Connection { get; set; }

        public VerticaParameterCollection Parameters { get; private set; }

        public VerticaParameter CreateParameter()
        {
            return new VerticaParameter();
        }

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand command = CreateInner())
            {
                return command.ExecuteNonQuery();
            }
        }

        public Object ExecuteScalar()
        {
            using (NpgsqlCommand command = CreateInner())
            {
                // Vertica sums integers to an integer where PostgreSQL sums a bigint to a numeric:
                // a whole numeric comes back as the long that Vertica gives.
                Object value = command.ExecuteScalar();
                if (value is decimal && decimal.Truncate((decimal)value) == (decimal)value && Math.Abs((decimal)value) <= long.MaxValue)
                    return (long)(decimal)value;
                return value;
            }
        }

        public VerticaDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public VerticaDataReader ExecuteReader(CommandBehavior behavior)
        {
            NpgsqlCommand command = CreateInner();
            VerticaDataReader reader = new VerticaDataReader(this.Connection, command, command.ExecuteReader(behavior));
            this.Connection.OpenReader = reader;
            return reader;
        }

        public void Dispose()
        {
        }

        private NpgsqlCommand CreateInner()
        {
            if (this.Connection == null)
                throw new InvalidOperationException("The command has no connection.");
            this.Connection.CloseOpenReader();
            NpgsqlCommand command = new NpgsqlCommand(ToPostgreSql(this.CommandText), this.Connection.Inner);
            // A transaction open on the connection takes in the command without being named.
            // Vertica has no unsigned types: an unsigned value goes as the next wider signed one.
            foreach (VerticaParameter parameter in this.Parameters)
                command.Parameters.AddWithValue(parameter.ParameterName, ToSigned(parameter.Value) ?? DBNull.Value);
            return command;
        }

        // Vertica's dialect where PostgreSQL lacks it, for the functions of the statistics schema's
        // shim: TIMESTAMPADD, DATEDIFF and TIMESTAMPDIFF take their bare date part quoted, and the
        // analytic PERCENTILE_DISC(p) WITHIN GROUP (ORDER BY e) OVER (...) becomes the aggregate
        // PERCENTILE_DISC_OVER(p, e) OVER (...).
        private static readonly Regex DatePart = new Regex(@"\b(TIMESTAMPADD|DATEDIFF|TIMESTAMPDIFF)\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex Percentile = new Regex(@"\bPERCENTILE_DISC\s*\(([^()]*)\)\s*WITHIN\s+GROUP\s*\(\s*ORDER\s+BY\s+([^()]*?)\s*\)\s*(?=OVER\b)", RegexOptions.IgnoreCase);

        private static String ToPostgreSql(String sql)
        {
            return sql == null ? null : Percentile.Replace(DatePart.Replace(sql, "$1('$2',"), "PERCENTILE_DISC_OVER($1, $2) ");
        }

        private static Object ToSigned(Object value)
        {
            if (value is uint)
                return (long)(uint)value;
            if (value is ushort)
                return (int)(ushort)value;
            if (value is ulong)
                return (decimal)(ulong)value;
            return value;
        }
    }
}
