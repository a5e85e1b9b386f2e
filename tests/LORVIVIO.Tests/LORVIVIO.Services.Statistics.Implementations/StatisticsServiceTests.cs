/*
 * Tests the tool-statistics services end to end: a real host process and its clients, against a
 * newly created database that Dispose drops. The constructor creates the database and builds an
 * in-process server description whose connection string points at it. The round-trip test also
 * copies the tools root to a temporary directory, rewrites the copy's connection string the same
 * way, and starts the host on it. Clients write sessions one-way, so the test polls the reporting
 * service until the effect is visible. It then checks each field and stops the host with a line on
 * its standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.Statistics;
using LORVIVIO.Services.Statistics.Clients;
using LORVIVIO.Services.Statistics.Contracts.DataContracts;
using LORVIVIO.Services.Statistics.Implementations;
using LORVIVIO.Tests.Configuration;
using MySql.Data.MySqlClient;
using Xunit;

namespace LORVIVIO.Tests.StatisticsServices
{
    /// <summary>
    /// The tool-statistics services hosted (as IIS would) by bin/StatisticsServiceHost.exe on the
    /// default server of toolsroot's statistics.xml (127.0.0.1), over a MariaDB database of their
    /// own that is dropped afterwards.
    /// </summary>
    [Collection("LogFactory")]
    public class StatisticsServiceTests : IDisposable
    {
        private const string AdminConnection = "Server=127.0.0.1;Port=3306;Uid=lorvivio;Pwd=lorvivio;SslMode=None;AutoEnlist=false";

        /// <summary>
        /// The random suffix makes the database name unique for each test instance, and twelve hex
        /// digits of a Guid keep the name short.
        /// </summary>
        private readonly string _database = "lorvivio_statistics_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        private readonly IStatisticsServer _server;

        /// <summary>
        /// Only the round-trip test fills this directory; the other test leaves it absent.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "130-toolsroot-" + Path.GetRandomFileName());

        public StatisticsServiceTests()
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            // The database must exist before any service or host opens a connection to it.
            Execute("CREATE DATABASE " + _database);

            // The configured server, with its connection string pointed at this test's database.
            XElement root = XElement.Load(ToolsRoot.FullPath("etc", "services", "statistics.xml"));
            XElement serverElement = root.Element("Servers").Element("Server");
            // Only the in-process server object sees this string. The host process reads its own
            // copy of statistics.xml, which StartHost rewrites.
            serverElement.Element("ConnectionString").Value = AdminConnection + ";Database=" + _database;
            // The clients address this server, and the refusal test hands it to
            // ApplicationSessionService directly.
            _server = new StatisticsServer(serverElement, root.Element("Services"), new XElementWcfConfigProvider(root));
        }

        public void Dispose()
        {
            Execute("DROP DATABASE IF EXISTS " + _database);
            // The catch covers the test that never calls StartHost: deleting a directory that does
            // not exist throws DirectoryNotFoundException, which is an IOException.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        [Fact]
        public void SessionAddedThroughTheClientIsReadBackThroughTheReportingService()
        {
            OnOwnThread(() =>
            {
            // The host is started on the worker thread too, and the finally below stops it on
            // every path, failed assertions included.
            using (Process host = StartHost())
            try
            {
                Guid parentGuid = Guid.NewGuid();
                Guid childGuid = Guid.NewGuid();
                DateTime opened = new DateTime(2015, 3, 4, 10, 20, 30, DateTimeKind.Utc);
                using (ApplicationSessionClient client = new ApplicationSessionClient(_server, Uri.UriSchemeNetTcp, NullLog.Default))
                using (ReportingClient report = new ReportingClient(_server, Uri.UriSchemeNetTcp, NullLog.Default))
                {
                    // The test waits until the parent is readable before sending the child that
                    // names it. A one-way call returns before the service has handled it, so
                    // without the wait the parent might not be stored yet.
                    client.AddSession(CreateSession(parentGuid, null, "Launcher", opened));
                    WaitFor(() => report.GetCompleteApplicationSessionData("Launch*", null, opened.AddDays(-1), opened.AddDays(1), 10).Length == 1);
                    client.AddSession(CreateSession(childGuid, parentGuid, "MapEditor", opened.AddMinutes(1)));
                    client.SetSessionExitInfo(new ApplicationSessionExit { SessionGuid = childGuid, ExitCode = 3, CloseTimestamp = opened.AddHours(1) });

                    CompleteApplicationSession read = null;
                    // Both conditions are needed: the session may become visible before the
                    // separate one-way exit call has landed, and only after that does ExitCode
                    // have a value.
                    WaitFor(() => (read = report.GetCompleteApplicationSessionData("Map*", "Launcher", opened.AddDays(-1), opened.AddDays(1), 10).SingleOrDefault()) != null
                        && read.ExitCode.HasValue);
                    Assert.Equal(childGuid, read.SessionGuid);
                    Assert.Equal(parentGuid, read.ParentSessionGuid);
                    Assert.Equal(opened.AddMinutes(1), read.OpenTimestamp);
                    Assert.Equal(opened.AddHours(1), read.CloseTimestamp);
                    Assert.Equal(3, read.ExitCode);
                    Assert.Equal("MapEditor", read.Application.ApplicationName);
                    // The user and machine details are read back from what CreateSession sent, so
                    // these values must match it.
                    Assert.Equal("northwind", read.User.Studio);
                    Assert.Equal(16u, read.Machine.LogicalProcessorCount);

                    BasicApplicationLaunchData launches = report.GetBasicApplicationLaunchData(null, null).Single(l => l.ApplicationName == "MapEditor");
                    Assert.Equal("Launcher", launches.ParentApplicationName);
                    Assert.Equal(1, launches.LaunchCount);
                }
            }
            finally
            {
                // An empty line on standard input is what stops the host, and it gets 60000 ms to
                // exit before it is killed.
                host.StandardInput.WriteLine();
                if (!host.WaitForExit(60000))
                    host.Kill();
            }
            });
        }

        /// <summary>
        /// Starts bin/StatisticsServiceHost.exe, as the README does, on a copy of toolsroot/ whose
        /// server keeps its sessions in this test's database, and waits until its services are open.
        /// </summary>
        private Process StartHost()
        {
            foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories))
            {
                // The relative path is the part of each file's path after the tools root directory
                // and its separator, placed under _root.
                string target = Path.Combine(_root, file.Substring(ToolsRoot.Directory.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string statisticsXml = Path.Combine(_root, "etc", "services", "statistics.xml");
            // The replace works on plain text, so the copy must contain exactly
            // Database=lorvivio_statistics; for the host to use this test's database.
            File.WriteAllText(statisticsXml, File.ReadAllText(statisticsXml).Replace("Database=lorvivio_statistics;", "Database=" + _database + ";"));

            // The executable is in a bin directory beside the tools root directory, not inside it.
            string exe = Path.Combine(Path.GetDirectoryName(ToolsRoot.Directory), "bin", "StatisticsServiceHost.exe");
            // Under Mono the exe is run through the mono command with its quoted path as argument;
            // otherwise it is started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Only the child's environment changes, so the host reads the rewritten copy while
            // this process keeps its own RS_TOOLSROOT.
            info.EnvironmentVariables["RS_TOOLSROOT"] = _root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process host = Process.Start(info);
            // The first output line is the readiness signal, and the services are open only once
            // it contains press Enter. If the process exits first, the line is null and the
            // failure message carries its error output.
            string line = host.StandardOutput.ReadLine();
            if (line == null || !line.Contains("press Enter"))
                Assert.Fail(line + host.StandardError.ReadToEnd());
            // Standard error keeps draining in the background, so the host cannot stall on a full
            // pipe. The task is not awaited.
            host.StandardError.ReadToEndAsync();
            return host;
        }

        [Fact]
        public void SessionTimestampsThatAreNotUtcAreRefused()
        {
            ApplicationSession session = CreateSession(Guid.NewGuid(), null, "Launcher", new DateTime(2015, 3, 4, 10, 20, 30, DateTimeKind.Local));
            // The check runs in the service class itself, so no host or client is needed, and a
            // Local timestamp alone is enough to be refused.
            Assert.Throws<ArgumentException>(() => new ApplicationSessionService(_server).AddSession(session));
        }

        private static ApplicationSession CreateSession(Guid guid, Guid? parent, string application, DateTime opened)
        {
            return new ApplicationSession
            {
                SessionGuid = guid,
                ParentSessionGuid = parent,
                OpenTimestamp = opened,
                Application = new Application { ApplicationName = application, Version = "1.0", Project = "sample", ToolsRoot = "x:/tools", LaunchLocation = "x:/tools/bin" },
                User = new User { UserName = "builder", Studio = "northwind" },
                Machine = new Machine { MachineName = "ws01", ProcessorName = "cpu", LogicalProcessorCount = 16, CoreCount = 8, MemoryCapacity = 34359738368UL, GraphicsCardName = "gpu" }
            };
        }

        /// <summary>
        /// Under Mono, opening a net.tcp host or client leaves an ambient transaction on the
        /// opening thread, which later database connections on that thread refuse; so the hosts
        /// and clients live on a thread of their own.
        /// </summary>
        private static void OnOwnThread(Action action)
        {
            // The worker thread sets this and the caller reads it after Join, which orders the
            // write before the read.
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
            });
            thread.Start();
            thread.Join();
            // The captured exception, assertion failures included, is wrapped in an
            // AggregateException, so the test fails with it as the inner exception.
            if (failure != null)
                throw new AggregateException(failure);
        }

        /// <summary>
        /// The session operations are one-way, so the test waits until their effect can be read.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            // At most 600 tries 100 ms apart, about a minute. The condition is checked once more
            // afterwards, so a timeout fails the assertion.
            for (int i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        private static void Execute(string sql)
        {
            // The scalar result is thrown away because the statements here only need to run.
            Scalar(sql);
        }

        private static object Scalar(string sql)
        {
            // Each statement opens and closes a connection of its own with no database selected,
            // so it can create and drop the test database.
            using (MySqlConnection connection = new MySqlConnection(AdminConnection))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
