// Stands in for Vertica.Data.VerticaClient.VerticaCommand and VerticaParameter of Vertica's
// ADO.NET driver: a SQL command with @name parameters, run through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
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
                return command.ExecuteScalar();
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
            NpgsqlCommand command = new NpgsqlCommand(this.CommandText, this.Connection.Inner);
            // A transaction open on the connection takes in the command without being named.
            // Vertica has no unsigned types: an unsigned value goes as the next wider signed one.
            foreach (VerticaParameter parameter in this.Parameters)
                command.Parameters.AddWithValue(parameter.ParameterName, ToSigned(parameter.Value) ?? DBNull.Value);
            return command;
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
