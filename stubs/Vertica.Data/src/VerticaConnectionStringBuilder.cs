// Stands in for Vertica.Data.VerticaClient.VerticaConnectionStringBuilder of Vertica's ADO.NET
// driver: builds the connection string of the PostgreSQL database that takes Vertica's place.
using System;
using Npgsql;

namespace Vertica.Data.VerticaClient
{
    /// <summary>
    /// Builds a connection string from the database host, name, user, password and pool size.
    /// </summary>
    public class VerticaConnectionStringBuilder
    {
        private readonly NpgsqlConnectionStringBuilder m_builder = new NpgsqlConnectionStringBuilder();

        public String Host
        {
            get { return m_builder.Host; }
            set { m_builder.Host = value; }
        }

        public int Port
        {
            get { return m_builder.Port; }
            set { m_builder.Port = value; }
        }

        public String Database
        {
            get { return m_builder.Database; }
            set { m_builder.Database = value; }
        }

        public String User
        {
            get { return m_builder.Username; }
            set { m_builder.Username = value; }
        }

        public String Password
        {
            get { return m_builder.Password; }
            set { m_builder.Password = value; }
        }

        public int MaxPoolSize
        {
            get { return m_builder.MaxPoolSize; }
            set { m_builder.MaxPoolSize = value; }
        }

        public override String ToString()
        {
            return m_builder.ConnectionString;
        }
    }
}
