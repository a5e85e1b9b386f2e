using System;
using System.Diagnostics;
using System.IO;
using System.Transactions;
using System.Xml.Linq;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.StatsServer;
using MySql.Data.MySqlClient;
using Xunit;

namespace LORVIVIO.Tests.StatisticsConsole
{
    /// <summary>
    /// The statistics server's web server stand-in started as its own process on a copy of toolsroot/ whose default
    /// statistics server "iis" and its Vertica server are at free ports (or the Vertica port given), on a database of its own, with the bug tracker stand-in that
    /// the console logs in to; programs run against it as their own processes.
    /// </summary>
    internal sealed class StatisticsSite : IDisposable
    {
        private readonly BugstarServer.Server m_bugstar;
        private readonly Process m_host;
        private readonly string m_database;

        public string Root { get; private set; }
        public Uri Address { get; private set; }

        public StatisticsSite(int verticaPort = 0)
        {
            IServer server = GameAssetServiceTests.Server();
            int bugstarPort = BugstarServer.Server.FreePort();
            this.Address = GameAssetServiceTests.FreeAddress("");
            this.m_database = "stats_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(server, "CREATE DATABASE " + this.m_database);

            this.Root = Path.Combine(Path.GetTempPath(), "stats-toolsroot-" + Path.GetRandomFileName());
            foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(ToolsRoot.Directory.Length + 1);
                if (relative.StartsWith("logs"))
                    continue;
                string target = Path.Combine(this.Root, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // The bug tracker's services move from the port the settings name to the free one.
            string bugstarAt = new Uri((string)XElement.Load(Path.Combine(this.Root, "etc", "bugstar.xml")).Element("Services").Element("RestService")).Authority;
            Patch(Path.Combine("etc", "bugstar.xml"), bugstarAt, "127.0.0.1:" + bugstarPort);
            Patch(Path.Combine("etc", "statistics.xml"), "\"8092\"", "\"" + this.Address.Port + "\"");
            Patch(Path.Combine("etc", "statistics.xml"), "db_name=\"" + server.DatabaseName + "\"", "db_name=\"" + this.m_database + "\"");
            Patch(Path.Combine("etc", "statistics.xml"), "port=\"8091\"", "port=\"" + (verticaPort != 0 ? verticaPort : GameAssetServiceTests.FreeAddress("").Port) + "\"");

            BugstarServer.BugstarStore store = new BugstarServer.BugstarStore();
            store.Load(XElement.Parse("<bugstar><studio id='1' name='North'/><project id='1' name='Testbed'>" +
                "<user><id>10</id><username>builder</username><password>builder</password><friendlyName>Build Account</friendlyName><studio>1</studio><developer>true</developer></user>" +
                "<mission><id>70</id><name>Prologue</name><missionId>PRO1</missionId><singleplayer>true</singleplayer><inactive>false</inactive>" +
                "<checkpoints><checkpoint><id>71</id><checkpoint>Start</checkpoint><ordering>0</ordering></checkpoint></checkpoints></mission>" +
                "</project></bugstar>"));
            this.m_bugstar = new BugstarServer.Server(
                new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/rest"),
                new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/rest/Attachment"),
                new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/j_spring_security_check"), store);
            this.m_bugstar.Start();

            this.m_host = Start("StatisticsServerHost.exe", "");
            string hostLog = "";
            string line;
            while ((line = this.m_host.StandardOutput.ReadLine()) != null && !line.Contains(" running "))
                hostLog += line + "\n";
            if (line == null)
                Assert.Fail(hostLog + this.m_host.StandardError.ReadToEnd());
            this.m_host.StandardOutput.ReadToEndAsync();
            this.m_host.StandardError.ReadToEndAsync();
        }

        /// <summary>
        /// Runs a program of the tools folder to its end; returns its exit code and everything it wrote.
        /// </summary>
        public int Run(string program, string arguments, out string output)
        {
            using (Process process = Start(program, arguments))
            {
                System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                output += errors.Result;
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Runs the statistics console on the given script against this server.
        /// </summary>
        public string RunConsole(string script)
        {
            string file = Path.Combine(this.Root, "script-" + Path.GetRandomFileName() + ".txt");
            File.WriteAllText(file, script);
            string log;
            int exitCode = Run("LORVIVIO.Statistics.Console.exe", "--server iis --script \"" + file + "\"", out log);
            Assert.True(exitCode == 0, log);
            return log;
        }

        /// <summary>
        /// The number of rows of a table of this server's database (those that meet the condition, when one is given).
        /// </summary>
        public long Count(string table, string condition = null)
        {
            IServer server = GameAssetServiceTests.Server();
            // As in GameAssetServiceTests.Server: out of any completed scope a net.tcp listener left on the thread.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (MySqlConnection connection = new MySqlConnection(String.Format(
                "Server={0};Database={1};Uid={2};Pwd={3};SslMode=None;AutoEnlist=false", server.DatabaseLocation, this.m_database, server.DatabaseUsername, server.DatabasePassword)))
            using (MySqlCommand command = new MySqlCommand("SELECT COUNT(*) FROM `" + table + "`" + (condition != null ? " WHERE " + condition : ""), connection))
            {
                connection.Open();
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public void Dispose()
        {
            try
            {
                this.m_host.Kill();
                this.m_host.WaitForExit();
                this.m_host.Dispose();
            }
            catch (InvalidOperationException) { }
            this.m_bugstar.Dispose();
            Execute(GameAssetServiceTests.Server(), "DROP DATABASE IF EXISTS " + this.m_database);
            try { Directory.Delete(this.Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private void Patch(string relative, string from, string to)
        {
            string file = Path.Combine(this.Root, relative);
            string text = File.ReadAllText(file);
            Assert.Contains(from, text);
            File.WriteAllText(file, text.Replace(from, to));
        }

        private Process Start(string program, string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["RS_TOOLSROOT"] = this.Root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Host programs that the tools start by name (the text editor) are found in the tools' bin folder.
            string bin = Path.Combine(Path.GetDirectoryName(ToolsRoot.Directory), "bin");
            info.EnvironmentVariables["PATH"] = bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            return Process.Start(info);
        }

        private static void Execute(IServer server, string sql)
        {
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (MySqlConnection connection = new MySqlConnection(String.Format(
                "Server={0};Uid={1};Pwd={2};SslMode=None;AutoEnlist=false", server.DatabaseLocation, server.DatabaseUsername, server.DatabasePassword)))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    } // StatisticsSite
} // LORVIVIO.Tests.StatisticsConsole
