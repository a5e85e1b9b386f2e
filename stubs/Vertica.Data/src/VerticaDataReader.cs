// Stands in for Vertica.Data.VerticaClient.VerticaDataReader of Vertica's ADO.NET driver: reads
// the rows of a query through Npgsql, converting each value to the type the caller asks for as
// Vertica's reader does (an unsigned or single-precision read of a wider column, for instance).
using System;
using System.Data;
using Npgsql;
using Vertica.Data.Internal.ADO.Net;

namespace Vertica.Data.VerticaClient
{
    /// <summary>
    /// The rows a command returned, read forward one at a time.
    /// </summary>
    public class VerticaDataReader : IDisposable
    {
        private readonly NpgsqlCommand m_command;
        private readonly NpgsqlDataReader m_reader;

        internal VerticaDataReader(NpgsqlCommand command, NpgsqlDataReader reader)
        {
            m_command = command;
            m_reader = reader;
        }

        public bool HasRows { get { return m_reader.HasRows; } }

        public int FieldCount { get { return m_reader.FieldCount; } }

        public bool Read() { return m_reader.Read(); }

        public String GetName(int i) { return m_reader.GetName(i); }

        public Type GetFieldType(int i) { return m_reader.GetFieldType(i); }

        public bool IsDBNull(int i) { return m_reader.IsDBNull(i); }

        public Object GetValue(int i) { return m_reader.GetValue(i); }

        public bool GetBoolean(int i) { return ValueConverter.To<bool>(m_reader.GetValue(i)); }

        public DateTime GetDateTime(int i) { return ValueConverter.To<DateTime>(m_reader.GetValue(i)); }

        public decimal GetDecimal(int i) { return ValueConverter.To<decimal>(m_reader.GetValue(i)); }

        public double GetDouble(int i) { return ValueConverter.To<double>(m_reader.GetValue(i)); }

        public float GetFloat(int i) { return ValueConverter.To<float>(m_reader.GetValue(i)); }

        public int GetInt32(int i) { return ValueConverter.To<int>(m_reader.GetValue(i)); }

        public long GetInt64(int i) { return ValueConverter.To<long>(m_reader.GetValue(i)); }

        public uint GetUInt32(int i) { return ValueConverter.To<uint>(m_reader.GetValue(i)); }

        public ulong GetUInt64(int i) { return ValueConverter.To<ulong>(m_reader.GetValue(i)); }

        public String GetString(int i) { return ValueConverter.To<String>(m_reader.GetValue(i)); }

        public TimeSpan GetInterval(int i) { return ValueConverter.To<TimeSpan>(m_reader.GetValue(i)); }

        public void Close()
        {
            m_reader.Close();
        }

        public void Dispose()
        {
            m_reader.Dispose();
            m_command.Dispose();
        }
    }
}
