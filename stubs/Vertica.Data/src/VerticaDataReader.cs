// Stands in for Vertica.Data.VerticaClient.VerticaDataReader of Vertica's ADO.NET driver: reads
// the rows of a query through Npgsql, converting each value to the type the caller asks for as
// Vertica's reader does (an unsigned or single-precision read of a wider column, for instance).
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using Vertica.Data.Internal.ADO.Net;

namespace Vertica.Data.VerticaClient
{
    /// <summary>
    /// The rows a command returned, read forward one at a time.
    /// </summary>
    public class VerticaDataReader : DbDataReader
    {
        private readonly VerticaConnection m_connection;
        private readonly NpgsqlCommand m_command;
        private readonly NpgsqlDataReader m_reader;

        internal VerticaDataReader(VerticaConnection connection, NpgsqlCommand command, NpgsqlDataReader reader)
        {
            m_connection = connection;
            m_command = command;
            m_reader = reader;
        }

        public override bool HasRows { get { return m_reader.HasRows; } }

        public override int FieldCount { get { return m_reader.FieldCount; } }

        public override int Depth { get { return m_reader.Depth; } }

        public override bool IsClosed { get { return m_reader.IsClosed; } }

        public override int RecordsAffected { get { return m_reader.RecordsAffected; } }

        public override Object this[int i] { get { return m_reader[i]; } }

        public override Object this[String name] { get { return m_reader[name]; } }

        public override bool Read() { return m_reader.Read(); }

        public override bool NextResult() { return m_reader.NextResult(); }

        public override String GetName(int i) { return m_reader.GetName(i); }

        public override int GetOrdinal(String name) { return m_reader.GetOrdinal(name); }

        public override String GetDataTypeName(int i) { return m_reader.GetDataTypeName(i); }

        public override Type GetFieldType(int i) { return m_reader.GetFieldType(i); }

        public override bool IsDBNull(int i) { return m_reader.IsDBNull(i); }

        public override Object GetValue(int i) { return m_reader.GetValue(i); }

        public override int GetValues(Object[] values) { return m_reader.GetValues(values); }

        public override System.Collections.IEnumerator GetEnumerator() { return m_reader.GetEnumerator(); }

        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            return m_reader.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length)
        {
            return m_reader.GetChars(i, fieldOffset, buffer, bufferOffset, length);
        }

        public override bool GetBoolean(int i) { return ValueConverter.To<bool>(m_reader.GetValue(i)); }

        public override byte GetByte(int i) { return ValueConverter.To<byte>(m_reader.GetValue(i)); }

        public override char GetChar(int i) { return ValueConverter.To<char>(m_reader.GetValue(i)); }

        public override Guid GetGuid(int i) { return m_reader.GetGuid(i); }

        public override short GetInt16(int i) { return ValueConverter.To<short>(m_reader.GetValue(i)); }

        public override DateTime GetDateTime(int i) { return ValueConverter.To<DateTime>(m_reader.GetValue(i)); }

        public override decimal GetDecimal(int i) { return ValueConverter.To<decimal>(m_reader.GetValue(i)); }

        public override double GetDouble(int i) { return ValueConverter.To<double>(m_reader.GetValue(i)); }

        public override float GetFloat(int i) { return ValueConverter.To<float>(m_reader.GetValue(i)); }

        public override int GetInt32(int i) { return ValueConverter.To<int>(m_reader.GetValue(i)); }

        public override long GetInt64(int i) { return ValueConverter.To<long>(m_reader.GetValue(i)); }

        public uint GetUInt32(int i) { return ValueConverter.To<uint>(m_reader.GetValue(i)); }

        public ulong GetUInt64(int i) { return ValueConverter.To<ulong>(m_reader.GetValue(i)); }

        public override String GetString(int i) { return ValueConverter.To<String>(m_reader.GetValue(i)); }

        public TimeSpan GetInterval(int i) { return ValueConverter.To<TimeSpan>(m_reader.GetValue(i)); }

        public override void Close()
        {
            m_reader.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_connection.OpenReader == this)
                    m_connection.OpenReader = null;
                m_reader.Dispose();
                m_command.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
