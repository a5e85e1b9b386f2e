/*
 * Sends telemetry through TelemetryClient to a search Node run locally on a free port, then reads
 * back what was stored with a match-all search. xUnit makes a new instance per test, so each test
 * starts its own Node in the constructor and disposes it afterwards. Flush runs before Documents
 * so that the events have been sent when they are read.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORVIVIO.Tests.EditorTelemetry
{
    using ElasticsearchServer;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Configuration;
    using LORVIVIO.Editor.Telemetry;
    using LORVIVIO.Telemetry;

    /// <summary>
    /// Log messages and tools/project properties sent through LORVIVIO.Editor.Telemetry to the
    /// Elasticsearch stand-in.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class EditorTelemetryTests : IDisposable
    {
        /// <summary>
        /// The port is fixed when the field is initialised, before the constructor starts the node.
        /// </summary>
        private readonly Node _node = new Node(FreePort());

        public EditorTelemetryTests()
        {
            _node.Start();
        }

        public void Dispose()
        {
            _node.Dispose();
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped straight
            // after the port is read, so the node can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private TelemetryClient NewClient()
        {
            return new TelemetryClient(new TelemetryConfig { CompartmentKey = "tools", ServiceAddress = _node.Address });
        }

        private JObject[] Documents()
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Searches the incoming index for every document; each hit's _source holds the
                // stored event.
                string response = web.UploadString(new Uri(_node.Address, "telemetry_tools_incoming/_search"),
                                                   "{\"query\":{\"match_all\":{}}}");
                return JObject.Parse(response)["hits"]["hits"].Select(hit => (JObject)hit["_source"]).ToArray();
            }
        }

        [Fact]
        public void LogMessagesOfTheModulesLevelsReachTheServerAsEvents()
        {
            var log = new Log("Exporter");
            TelemetryClient client = NewClient();
            // This module passes only errors and warnings on to the server.
            client.AddLogModule(log, new[] { LogLevel.Error, LogLevel.Warning });
            // The log itself lets every level through to the module's target; the module's levels filter.
            log.Targets.Single().LogLevelOverride = LogLevel.Debug;

            // The warning is formatted to "Texture rock has no mip maps" with "rock.dds" as its
            // context, and it is sent. The debug line reaches the module but is dropped by the
            // module's levels, which leaves a single document.
            log.WarningCtx("rock.dds", "Texture {0} has no mip maps", "rock");
            log.Debug("Reading rock.dds");
            client.Flush();

            JObject source = Documents().Single();
            Assert.Equal("LogMessage", (string)source["name"]);
            Assert.Equal("Warning", (string)source["properties"]["LogLevel"]);
            Assert.Equal("Texture rock has no mip maps", (string)source["properties"]["LogMessage"]);
            Assert.Equal("rock.dds", (string)source["properties"]["LogMessageContext"]);
        }

        [Fact]
        public void ProjectInitialisersStampToolsAndBranchProperties()
        {
            using (var root = new ToolsBranchRoot())
            {
                IConfig config = root.Config;
                IBranch branch = config.Projects.Single().Branches["dev"];
                TelemetryClient client = NewClient();
                client.Config.AddInitialiser(new ToolsConfigurationInitialiser(config));
                client.Config.AddInitialiser(new GameProjectConfigurationInitialiser(branch));

                // One event carries the properties both initialisers add. The tools configuration
                // supplies the studio and tools branch, and the branch supplies the project, core
                // project and branch names.
                client.TrackEvent("FileOpened");
                // Flushing inside the using block sends the event before the root is disposed; the
                // stored document is read only afterwards.
                client.Flush();
            }

            JObject properties = (JObject)Documents().Single()["properties"];
            Assert.Equal("northwind", (string)properties["Studio"]);
            Assert.Equal("dev", (string)properties["ToolsBranchName"]);
            Assert.Equal("sample", (string)properties["ProjectName"]);
            Assert.Equal("sample", (string)properties["CoreProjectName"]);
            Assert.Equal("dev", (string)properties["BranchName"]);
        }
    }
}
