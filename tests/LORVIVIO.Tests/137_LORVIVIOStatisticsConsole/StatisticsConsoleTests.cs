using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Linq;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Services;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.StatsServer;
using Xunit;

namespace LORVIVIO.Tests.StatisticsConsole
{
    /// <summary>
    /// Runs the statistics console, as its own process, on a copy of toolsroot/ whose bug tracker and
    /// "iis" statistics server point at a bug tracker stand-in and a level service started here.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class StatisticsConsoleTests
    {
        [Fact]
        public void SyncAssetsLevelsStoresTheBranchLevelsOnTheServer()
        {
            OwnThread.Run(() =>
            {
                IServer server = GameAssetServiceTests.Server();
                int bugstarPort = BugstarServer.Server.FreePort();
                Uri levelAddress = GameAssetServiceTests.FreeAddress("Level.svc");
                string root = Path.Combine(Path.GetTempPath(), "137-toolsroot-" + Path.GetRandomFileName());
                foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(ToolsRoot.Directory.Length + 1);
                    if (relative.StartsWith("logs"))
                        continue;
                    string target = Path.Combine(root, relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string bugstarXml = Path.Combine(root, "etc", "bugstar.xml");
                File.WriteAllText(bugstarXml, File.ReadAllText(bugstarXml).Replace("127.0.0.1:8080", "127.0.0.1:" + bugstarPort));
                string statisticsXml = Path.Combine(root, "etc", "statistics.xml");
                File.WriteAllText(statisticsXml, File.ReadAllText(statisticsXml).Replace("\"8092\"", "\"" + levelAddress.Port + "\""));
                string script = Path.Combine(root, "script.txt");
                File.WriteAllText(script, "sync-assets LEVELS\n");

                BugstarServer.BugstarStore store = new BugstarServer.BugstarStore();
                store.Load(XElement.Parse("<bugstar><studio id='1' name='North'/><project id='1' name='Testbed'>" +
                    "<user><id>10</id><username>builder</username><password>builder</password><friendlyName>Build Account</friendlyName><studio>1</studio><developer>true</developer></user>" +
                    "</project></bugstar>"));
                ServiceHost host = new ConfigServiceHost(new LevelService(server), levelAddress);
                host.AddServiceEndpoint(typeof(ILevelService), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, levelAddress);
                host.Description.Behaviors.Find<ServiceDebugBehavior>().HttpHelpPageEnabled = false;
                DateTime started = DateTime.UtcNow.AddSeconds(-2);
                using (BugstarServer.Server bugstar = new BugstarServer.Server(
                    new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/rest"),
                    new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/rest/Attachment"),
                    new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/j_spring_security_check"), store))
                {
                    bugstar.Start();
                    host.Open();
                    try
                    {
                        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Statistics.Console.exe");
                        bool mono = Type.GetType("Mono.Runtime") != null;
                        string arguments = "--server iis --script \"" + script + "\"";
                        string log;
                        ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
                        {
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                        };
                        info.EnvironmentVariables["RS_TOOLSROOT"] = root;
                        info.EnvironmentVariables["MONO_IOMAP"] = "all";
                        using (Process process = Process.Start(info))
                        {
                            System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                            string output = process.StandardOutput.ReadToEnd();
                            process.WaitForExit();
                            log = output + errors.Result;
                            Assert.True(process.ExitCode == 0, log);
                        }

                        // The branch's level list names "testbed" first; the level is identified by its name hash.
                        using (LevelClient levels = new LevelClient(new BasicHttpBinding(), new EndpointAddress(levelAddress), false))
                        {
                            LevelDto level = levels.GetByIdentifier(LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("testbed").ToString());
                            Assert.Equal("testbed", level.Name);
                            Assert.Equal(1u, level.LevelIdx);
                            Assert.True(level.ModifiedOn >= started, log);
                        }
                    }
                    finally
                    {
                        host.Close();
                        try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                    }
                }
            });
        }
    }
}
