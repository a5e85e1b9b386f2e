using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.Reports;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;
using LORVIVIO.Statistics.Server.Services;
using LORVIVIO.Statistics.VerticaServices.Service;
using ReportService = LORVIVIO.Statistics.Server.Services.ReportService;
using LORVIVIO.Tests.Configuration;
using Vertica.Data.VerticaClient;
using Xunit;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// The server's report service running its MEF reports: the Vertica ones ask the Vertica
    /// report service (hosted on 127.0.0.1 over PostgreSQL standing in for Vertica) inside a
    /// transaction on the server's MariaDB database.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ReportServiceTests
    {
        /// <summary>Build "62000.3" as the reports send it: (62000 &lt;&lt; 4) | 3.</summary>
        private const uint TestBuild = 992003;
        private const uint TestLevel = 424242;

        [Fact]
        public void MemoryShortfallReportRunsThroughTheReportService()
        {
            // The reports' Vertica client reads its endpoint from the host's configuration, so the
            // report service runs in a domain of its own with that configuration.
            AppDomain domain = AppDomain.CreateDomain("reports", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = WriteHostConfiguration()
            });
            // The domain is not unloaded: Mono aborts unloading a domain that has hosted services.
            Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            runner.Run();
        }

        /// <summary>
        /// Runs the report service in the domain that holds the host configuration. Failures come
        /// back as plain exceptions, which cross the domain boundary.
        /// </summary>
        private class Runner : MarshalByRefObject
        {
            public void Run()
            {
                // Mono's channel factory looks the configured contract up by name, through every
                // loaded assembly unless the name resolves at once.
                AppDomain.CurrentDomain.TypeResolve += (sender, e) =>
                    e.Name == typeof(IReportService).FullName ? typeof(IReportService).Assembly : null;
                try
                {
                    OwnThread.Run(RunReports);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        private static void RunReports()
        {
            ReportServer server = new ReportServer(GameAssetServiceTests.Server(), new StatisticsConfig().DefaultServer.VerticaServer);
            PrepareVertica(server.VerticaServer);
            IList<ServiceHost> hosts = VerticaServiceHost.Start(server.VerticaServer);
            try
            {
                ReportService service = new ReportService(server);
                Assert.Contains("VerticaMemoryShortfall", service.GetAvailableReportList());

                // The client asks for the report's parameters and fills them in by name.
                List<ReportParameter> parameters = service.GetReportParameters("VerticaMemoryShortfall");
                Dictionary<String, String> values = new Dictionary<String, String>
                {
                    { "BuildIdentifier", "62000.3" }, { "PlatformName", "PS3" },
                    { "LevelIdentifier", TestLevel.ToString() }, { "Resolution", "10" }
                };
                Assert.Equal(values.Keys.OrderBy(item => item), parameters.Select(item => item.Name).OrderBy(item => item));
                parameters.ForEach(item => item.Value = values[item.Name]);

                // Two samples of the level fall in the (10, 10) cell; the other level's is left out.
                List<MemoryShortfallStat> stats = (List<MemoryShortfallStat>)service.RunReport("VerticaMemoryShortfall", true, parameters);
                MemoryShortfallStat cell = Assert.Single(stats);
                Assert.Equal(10f, cell.X);
                Assert.Equal(10f, cell.Y);
                Assert.Equal(2, cell.SampleSize);
                Assert.Equal(100.0, cell.MinPhysicalShortfall);
                Assert.Equal(200.0, cell.AvgPhysicalShortfall);
                Assert.Equal(30.0, cell.MaxVirtualShortfall);

                // A second run of the same parameters is answered from the report cache, even with
                // the samples gone.
                DeleteSamples(server.VerticaServer);
                Assert.Equal(2, ((List<MemoryShortfallStat>)service.RunReport("VerticaMemoryShortfall", false, parameters)).Single().SampleSize);

                // A parameter left out is refused before the report runs.
                Assert.Throws<ArgumentException>(() => { service.RunReport("VerticaMemoryShortfall", true, parameters.Skip(1).ToList()); });
            }
            finally
            {
                foreach (ServiceHost host in hosts)
                    host.Close();
            }
        }

        /// <summary>
        /// The host configuration of the report service: this domain's own configuration with the
        /// Vertica report client's endpoint (its address is rewritten from the Vertica server's
        /// settings when the client is made).
        /// </summary>
        private static String WriteHostConfiguration()
        {
            String current = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XDocument config = (current != null && File.Exists(current)) ? XDocument.Load(current) : new XDocument(new XElement("configuration"));
            config.Root.Add(XElement.Parse(
                "<system.serviceModel><bindings><basicHttpBinding><binding name=\"reports\" maxReceivedMessageSize=\"2147483647\" /></basicHttpBinding></bindings>" +
                "<client><endpoint address=\"http://127.0.0.1:8080/VerticaService/Reports\" binding=\"basicHttpBinding\" bindingConfiguration=\"reports\" " +
                "contract=\"" + typeof(IReportService).FullName + "\" /></client></system.serviceModel>"));
            String path = Path.Combine(Path.GetTempPath(), "statistics-reports-" + Guid.NewGuid().ToString("N") + ".config");
            config.Save(path);
            return path;
        }

        /// <summary>
        /// Creates the Vertica schema from the Vertica service's own SQL and puts in three memory
        /// shortfall samples of the test build: two in the test level, one in another level.
        /// </summary>
        private static void PrepareVertica(IVerticaServer server)
        {
            using (VerticaConnection conn = Connect(server))
            {
                Execute(conn, File.ReadAllText(Path.Combine(ToolsRoot.Directory, "..", "142_LORVIVIOStatisticsVerticaService", "sql", "schema.sql")));
            }
            DeleteSamples(server);
            using (VerticaConnection conn = Connect(server))
            {
                double[][] samples = { new double[] { 9920031, TestLevel, 12, 18, 100, 10 }, new double[] { 9920032, TestLevel, 15, 11, 300, 30 }, new double[] { 9920033, TestLevel + 1, 12, 18, 900, 90 } };
                foreach (double[] sample in samples)
                {
                    Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5_header (SubmissionId, ver, lvl) VALUES (@id, @ver, @lvl)", sample);
                    Execute(conn, "INSERT INTO gta5_ps3.Telemetry_Gta5Debug_HEATMAP (SubmissionId, TupleId, x, y, msf, vsf) VALUES (@id, 1, @x, @y, @msf, @vsf)", sample);
                }
            }
        }

        private static void DeleteSamples(IVerticaServer server)
        {
            using (VerticaConnection conn = Connect(server))
            {
                Execute(conn, "DELETE FROM gta5_ps3.Telemetry_Gta5Debug_HEATMAP WHERE SubmissionId IN (SELECT SubmissionId FROM gta5_ps3.Telemetry_Gta5_header WHERE ver=@ver)");
                Execute(conn, "DELETE FROM gta5_ps3.Telemetry_Gta5_header WHERE ver=@ver");
            }
        }

        private static VerticaConnection Connect(IVerticaServer server)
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
            return conn;
        }

        private static void Execute(VerticaConnection conn, String sql, double[] sample = null)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sql;
            command.Parameters.Add(new VerticaParameter("ver", (long)TestBuild));
            if (sample != null)
            {
                command.Parameters.Add(new VerticaParameter("id", (long)sample[0]));
                command.Parameters.Add(new VerticaParameter("lvl", (long)sample[1]));
                command.Parameters.Add(new VerticaParameter("x", sample[2]));
                command.Parameters.Add(new VerticaParameter("y", sample[3]));
                command.Parameters.Add(new VerticaParameter("msf", sample[4]));
                command.Parameters.Add(new VerticaParameter("vsf", sample[5]));
            }
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// The toolsroot's "iis" server (its MariaDB database) with the Vertica server and a
        /// report cache folder of the test.
        /// </summary>
        private class ReportServer : IServer
        {
            private readonly IServer m_server;

            public ReportServer(IServer server, IVerticaServer verticaServer)
            {
                m_server = server;
                this.VerticaServer = verticaServer;
                this.ReportCacheDir = Path.Combine(Path.GetTempPath(), "statistics-reports-" + Guid.NewGuid().ToString("N"));
            }

            public String Name { get { return m_server.Name; } }
            public String Address { get { return m_server.Address; } }
            public uint Port { get { return m_server.Port; } }
            public int HttpPort { get { return m_server.HttpPort; } }
            public int TcpPort { get { return m_server.TcpPort; } }
            public bool UsingIIS { get { return m_server.UsingIIS; } }
            public String ReportCacheDir { get; private set; }
            public IVerticaServer VerticaServer { get; private set; }
            public IStatisticsConfig Config { get { return m_server.Config; } }
            public bool ReadOnly { get { return m_server.ReadOnly; } }
            public String DatabaseLocation { get { return m_server.DatabaseLocation; } }
            public String DatabaseName { get { return m_server.DatabaseName; } }
            public String DatabaseUsername { get { return m_server.DatabaseUsername; } }
            public String DatabasePassword { get { return m_server.DatabasePassword; } }
        }
    }
}
