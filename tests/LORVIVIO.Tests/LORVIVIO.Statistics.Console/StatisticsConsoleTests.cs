using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Xml.Linq;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.StatsServer;
using Xunit;

namespace LORVIVIO.Tests.StatisticsConsole
{
    /// <summary>
    /// Starts the statistics server's web server stand-in and runs the statistics console against it, each as its own
    /// process, on a copy of toolsroot/ whose bug tracker and "iis" statistics server point at a bug tracker stand-in
    /// and free ports here, and whose content tree names the testbed section's export data.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class StatisticsConsoleTests
    {
        /// <summary>
        /// The caller must drain both redirected streams, or the child can block once a pipe buffer
        /// fills.
        /// </summary>
        private static Process Start(string program, string arguments, string toolsroot)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program);
            // The Mono.Runtime type resolves only under Mono. In that case the exe path is quoted
            // and put in front of the arguments, so a path with spaces stays one argument to mono.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // The child reads its settings from the temporary copy rather than the shared tools
            // root.
            info.EnvironmentVariables["RS_TOOLSROOT"] = toolsroot;
            // Under Mono this makes file lookups ignore case and accept backslash separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        [Fact]
        public void BuildLookupTheServerFailsPutsNoBuild()
        {
            OwnThread.Run(() =>
            {
                // The "iis" statistics server's port answers every request as unavailable.
                Uri site = GameAssetServiceTests.FreeAddress("");
                // The random name keeps this copy apart from any other copy left in the temp
                // folder.
                string root = Path.Combine(Path.GetTempPath(), "137-toolsroot-" + Path.GetRandomFileName());
                ToolsRoot.CopyTo(root);
                string statisticsXml = Path.Combine(root, "etc", "statistics.xml");
                // Every quoted "8092" becomes the free port; for example, port 50123 gives
                // "50123". The quotes keep the match to whole attribute values.
                File.WriteAllText(statisticsXml, File.ReadAllText(statisticsXml).Replace("\"8092\"", "\"" + site.Port + "\""));
                string script = Path.Combine(root, "script.txt");
                // Flagging build 4242 needs a lookup of that build first, which this server
                // refuses.
                File.WriteAllText(script, "build-flag 4242 ASSETSTATS true\n");

                // The listener task and the test thread both use this list, so every access takes
                // its lock.
                List<string> actions = new List<string>();
                using (HttpListener listener = new HttpListener())
                {
                    listener.Prefixes.Add(site.ToString());
                    listener.Start();
                    // The loop ends when GetContext throws after the listener is disposed at the
                    // end of the using block. The empty catch swallows that exception.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            while (true)
                            {
                                HttpListenerContext context = listener.GetContext();
                                lock (actions)
                                    actions.Add(context.Request.Headers["SOAPAction"]);
                                // Every request, whatever its action, fails with Service
                                // Unavailable.
                                context.Response.StatusCode = 503;
                                context.Response.Close();
                            }
                        }
                        catch (Exception) { }
                    });
                    try
                    {
                        using (Process console = Start("LORVIVIO.Statistics.Console.exe", "--server iis --script \"" + script + "\"", root))
                        {
                            // Stderr is read asynchronously while stdout is read to its end, so
                            // neither pipe can fill and stall the console.
                            System.Threading.Tasks.Task<string> errors = console.StandardError.ReadToEndAsync();
                            string log = console.StandardOutput.ReadToEnd();
                            console.WaitForExit();
                            log += errors.Result;
                            // The failed lookup ends the script as a failure, and no build is put in its place.
                            Assert.True(console.ExitCode != 0, log);
                            lock (actions)
                            {
                                // SOAPAction holds the full action URI, so the checks match on the
                                // operation name as a substring.
                                Assert.Contains(actions, item => item.Contains("GetByIdentifier"));
                                Assert.DoesNotContain(actions, item => item.Contains("PutAsset"));
                            }
                        }
                    }
                    finally
                    {
                        // Cleanup errors are ignored so they cannot replace the test's own result.
                        try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                    }
                }
            });
        }

        [Fact]
        public void SyncedLevelsMapSectionsArchetypesAndBuildAreServedByTheStartedServer()
        {
            OwnThread.Run(() =>
            {
                GameAssetServiceTests.Server();
                int bugstarPort = BugstarServer.Server.FreePort();
                Uri site = GameAssetServiceTests.FreeAddress("");
                string root = Path.Combine(Path.GetTempPath(), "137-toolsroot-" + Path.GetRandomFileName());
                // Files are copied one by one so that any relative path starting with "logs" is
                // left out.
                foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories))
                {
                    // The +1 drops the separator after the root, which assumes ToolsRoot.Directory
                    // has no trailing separator.
                    string relative = file.Substring(ToolsRoot.Directory.Length + 1);
                    if (relative.StartsWith("logs"))
                        continue;
                    string target = Path.Combine(root, relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string bugstarXml = Path.Combine(root, "etc", "bugstar.xml");
                string bugstarAt = new Uri((string)XElement.Load(bugstarXml).Element("Services").Element("RestService")).Authority;
                File.WriteAllText(bugstarXml, File.ReadAllText(bugstarXml).Replace(bugstarAt, "127.0.0.1:" + bugstarPort));
                string statisticsXml = Path.Combine(root, "etc", "statistics.xml");
                File.WriteAllText(statisticsXml, File.ReadAllText(statisticsXml).Replace("\"8092\"", "\"" + site.Port + "\""));
                string script = Path.Combine(root, "script.txt");
                // A build is made on the server the first time a command names it; its game version comes from its number.
                uint buildNumber = (uint)new Random().Next(1000, 100000);
                // Four newline-separated commands: three asset syncs, then the build flag on a
                // random build number.
                File.WriteAllText(script, "sync-assets LEVELS\nsync-assets MAPSECTIONS\nsync-assets ARCHETYPES\nbuild-flag " + buildNumber + " ASSETSTATS true\n");

                BugstarServer.BugstarStore store = new BugstarServer.BugstarStore();
                // One studio, one project, and the builder account the console logs in with.
                store.Load(XElement.Parse("<bugstar><studio id='1' name='North'/><project id='1' name='Testbed'>" +
                    "<user><id>10</id><username>builder</username><password>builder</password><friendlyName>Build Account</friendlyName><studio>1</studio><developer>true</developer></user>" +
                    "</project></bugstar>"));
                // The two seconds of slack before now are there for the ModifiedOn checks below.
                DateTime started = DateTime.UtcNow.AddSeconds(-2);
                using (BugstarServer.Server bugstar = new BugstarServer.Server(
                    new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/rest"),
                    new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/rest/Attachment"),
                    new Uri("http://127.0.0.1:" + bugstarPort + "/BugstarRestService-1.0/j_spring_security_check"), store))
                using (Process host = Start("StatisticsServerHost.exe", "", root))
                {
                    // The bug tracker is listening before any console is started.
                    bugstar.Start();
                    try
                    {
                        string hostLog = "";
                        string line;
                        // Host lines are collected until one contains " running ". If the stream
                        // ends first, the host has stopped, and the test fails with what it wrote
                        // on both streams.
                        while ((line = host.StandardOutput.ReadLine()) != null && !line.Contains(" running "))
                            hostLog += line + "\n";
                        if (line == null)
                            Assert.Fail(hostLog + host.StandardError.ReadToEnd());
                        // The rest of the host's output is drained in the background so the
                        // running host never blocks on a full pipe; these tasks are not awaited.
                        host.StandardOutput.ReadToEndAsync();
                        host.StandardError.ReadToEndAsync();

                        string log;
                        using (Process console = Start("LORVIVIO.Statistics.Console.exe", "--server iis --script \"" + script + "\"", root))
                        {
                            System.Threading.Tasks.Task<string> errors = console.StandardError.ReadToEndAsync();
                            string output = console.StandardOutput.ReadToEnd();
                            console.WaitForExit();
                            log = output + errors.Result;
                            // A nonzero exit code fails the test with the console's combined log
                            // as the message.
                            Assert.True(console.ExitCode == 0, log);
                        }

                        // The branch's level list names "testbed" first; assets are identified by their name hash.
                        using (LevelClient levels = new LevelClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site, "Level.svc")), false))
                        {
                            // Assets are looked up by the decimal text of the name's hash.
                            LevelDto level = levels.GetByIdentifier(LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("testbed").ToString());
                            Assert.Equal("testbed", level.Name);
                            // The level listed first gets index 1.
                            Assert.Equal(1u, level.LevelIdx);
                            Assert.True(level.ModifiedOn >= started, log);
                        }

                        using (MapSectionClient sections = new MapSectionClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site, "MapSection.svc")), false))
                        {
                            MapSectionDto section = sections.GetByIdentifier(LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("testbed_01").ToString());
                            Assert.Equal("testbed_01", section.Name);
                            Assert.True(section.ModifiedOn >= started, log);
                        }

                        // The section's archetypes, each sent as its kind.
                        using (ArchetypeClient archetypes = new ArchetypeClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site, "Archetype.svc")), false))
                        {
                            string bench = LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("tb_bench").ToString();
                            // The drawables list is searched for the bench's identifier, and
                            // Single demands exactly one match.
                            ArchetypeDto archetype = archetypes.GetAllDrawables().Items.Single(item => item.Identifier == bench);
                            Assert.Equal("tb_bench", archetype.Name);
                            Assert.True(archetype.ModifiedOn >= started, log);
                        }

                        using (BuildClient builds = new BuildClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site, "Build.svc")), false))
                        {
                            BuildDto build = builds.GetByIdentifier(buildNumber.ToString());
                            Assert.True(build.ModifiedOn >= started, log);
                            // The game version is the build number shifted left four bits. For
                            // example, 1234 << 4 = 19744. The largest number drawn, 99999, gives
                            // 1599984, which fits in a uint.
                            Assert.Equal(buildNumber << 4, build.GameVersion);
                        }
                    }
                    finally
                    {
                        // The host keeps running after the checks, so it is killed and waited for
                        // before its tools root copy is deleted.
                        host.Kill();
                        host.WaitForExit();
                        try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                    }
                }
            });
        }
    }
}
