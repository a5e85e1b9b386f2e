using System;
using System.IO;
using System.ServiceModel;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.StatisticsConsole;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Tests.VerticaServices
{
    /// <summary>
    /// The statistics database as the Vertica service tests use it, and the report service hosted as
    /// the web server would host it.
    /// </summary>
    internal static class VerticaTestDatabase
    {
        /// <summary>
        /// Drops the schemas of the statistics database and creates them anew, empty, from the service's
        /// own SQL; returns the open connection.
        /// </summary>
        public static VerticaConnection Open(IVerticaServer server)
        {
            VerticaConnectionStringBuilder builder = new VerticaConnectionStringBuilder
            {
                Host = server.DatabaseLocation,
                Database = server.DatabaseName,
                User = server.DatabaseUsername,
                Password = server.DatabasePassword
            };
            VerticaConnection conn = new VerticaConnection(builder.ToString());
            conn.Open();
            Execute(conn, "DROP SCHEMA IF EXISTS socialclub, ugc, gta5_ps3, gta5_xbox360, gta5_sc, gta5_win CASCADE");
            Execute(conn, File.ReadAllText(Path.Combine(ToolsRoot.Directory, "..",
                "LORVIVIO.Statistics.VerticaServices", "sql", "schema.sql")));
            return conn;
        }

        public static void Execute(VerticaConnection conn, String sql, params VerticaParameter[] parameters)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sql;
            foreach (VerticaParameter parameter in parameters)
                command.Parameters.Add(parameter);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The configured Vertica server at a free port of its own, so that no test's services meet
        /// a listener that an earlier test opened on the configured port.
        /// </summary>
        public static IVerticaServer OwnPort(IVerticaServer server)
        {
            return new OwnPortServer(server, StatsServer.GameAssetServiceTests.FreeAddress("").Port);
        }

        internal sealed class OwnPortServer : IVerticaServer
        {
            private readonly IVerticaServer m_Server;

            public OwnPortServer(IVerticaServer server, int port)
            {
                m_Server = server;
                this.Port = port;
            }

            public int Port { get; private set; }
            public String Name { get { return m_Server.Name; } }
            public String Address { get { return m_Server.Address; } }
            public String Service { get { return m_Server.Service; } }
            public String DatabaseLocation { get { return m_Server.DatabaseLocation; } }
            public String DatabaseName { get { return m_Server.DatabaseName; } }
            public String DatabaseUsername { get { return m_Server.DatabaseUsername; } }
            public String DatabasePassword { get { return m_Server.DatabasePassword; } }
        }

        /// <summary>
        /// Hosts the data and report services on the server's Vertica server as the web server
        /// stand-in does, in a process of its own, and hands a report service client to the action.
        /// </summary>
        public static void WithReportService(IVerticaServer server, Action<IReportService> action)
        {
            using (new StatisticsSite(server.Port))
            {
                WithReportClient(String.Format("http://{0}:{1}/{2}/Reports", server.Address, server.Port, server.Service), action);
            }
        }

        /// <summary>
        /// Hands a client of the report service at the address to the action.
        /// </summary>
        public static void WithReportClient(String address, Action<IReportService> action)
        {
            using (ChannelFactory<IReportService> factory = new ChannelFactory<IReportService>(
                new BasicHttpBinding { MaxReceivedMessageSize = Int32.MaxValue }, new EndpointAddress(address)))
            {
                VerticaKnownTypesBehavior.Apply(factory.Endpoint);
                action(factory.CreateChannel());
            }
        }
    }
}
