// Stands in for Vertica.Data.VerticaClient.VerticaConnection of Vertica's ADO.NET driver: a
// connection to the PostgreSQL database that takes Vertica's place, through Npgsql.
using System;
using System.Data;
using Npgsql;

namespace Vertica.Data.VerticaClient
{
    /// <summary>
    /// Handles a notice the database server sends on a connection.
    /// </summary>
    public delegate void VerticaInfoMessageEventHandler(object sender, VerticaInfoMessageEventArgs e);

    /// <summary>
    /// A notice the database server sent: its SQL state and message.
    /// </summary>
    public class VerticaInfoMessageEventArgs : EventArgs
    {
        public VerticaInfoMessageEventArgs(String sqlState, String message)
        {
            this.SqlState = sqlState;
            this.Message = message;
        }

        public String SqlState { get; private set; }

        public String Message { get; private set; }
    }

    /// <summary>
    /// An open or closed connection to the database.
    /// </summary>
    public class VerticaConnection : IDisposable
    {
        internal NpgsqlConnection Inner { get; private set; }

        /// <summary>
        /// The reader of the last query, while it is open. The server takes one result at a time:
        /// a new command or the end of a transaction closes a reader the caller left open.
        /// </summary>
        internal VerticaDataReader OpenReader { get; set; }

        internal void CloseOpenReader()
        {
            VerticaDataReader reader = this.OpenReader;
            this.OpenReader = null;
            if (reader != null)
                reader.Dispose();
        }

        /// <summary>
        /// Raised for each notice the server sends while the connection is open.
        /// </summary>
        public event VerticaInfoMessageEventHandler InfoMessage;

        public VerticaConnection(String connectionString)
        {
            this.Inner = new NpgsqlConnection(connectionString);
            this.Inner.Notice += (sender, e) =>
            {
                VerticaInfoMessageEventHandler handler = this.InfoMessage;
                if (handler != null)
                    handler(this, new VerticaInfoMessageEventArgs(e.Notice.SqlState, e.Notice.MessageText));
            };
        }

        public ConnectionState State
        {
            get { return this.Inner.State; }
        }

        public void Open()
        {
            this.Inner.Open();
        }

        public void Close()
        {
            this.CloseOpenReader();
            this.Inner.Close();
        }

        public VerticaCommand CreateCommand()
        {
            return new VerticaCommand { Connection = this };
        }

        /// <summary>
        /// Starts a transaction that the connection's commands take part in until it ends.
        /// </summary>
        public VerticaTransaction BeginTransaction()
        {
            this.CloseOpenReader();
            return new VerticaTransaction(this, this.Inner.BeginTransaction());
        }

        public void Dispose()
        {
            this.Inner.Dispose();
        }
    }

    /// <summary>
    /// A transaction on a connection.
    /// </summary>
    public class VerticaTransaction : IDisposable
    {
        private readonly VerticaConnection m_connection;
        private readonly NpgsqlTransaction m_inner;

        internal VerticaTransaction(VerticaConnection connection, NpgsqlTransaction inner)
        {
            m_connection = connection;
            m_inner = inner;
        }

        public void Commit()
        {
            m_connection.CloseOpenReader();
            m_inner.Commit();
        }

        public void Rollback()
        {
            m_connection.CloseOpenReader();
            m_inner.Rollback();
        }

        public void Dispose()
        {
            m_inner.Dispose();
        }
    }
}
