/*
 * Starts a search Node on a free loopback port for each test. It builds a 3ds Max telemetry client
 * from a ToolsBranchRoot configuration and redirects its ServiceAddress to the node. It then sends
 * one event and searches the telemetry_techart_incoming index over HTTP for it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORVIVIO.Tests.TechArtTelemetry
{
    using ElasticsearchServer;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Tests.EditorTelemetry;
    using TelemetryClientFactory = LORVIVIO.TechArt.Telemetry.TelemetryClientFactory;

    /// <summary>
    /// Tech-art telemetry clients sending to the Elasticsearch stand-in, which the client's
    /// ServiceAddress setting points at.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class TechArtTelemetryTests : IDisposable
    {
        /// <summary>
        /// The port is chosen when the field is initialised, before the constructor starts the
        /// node.
        /// </summary>
        private readonly Node _node = new Node(FreePort());

        public TechArtTelemetryTests()
        {
            _node.Start();
        }

        public void Dispose()
        {
            _node.Dispose();
        }

        /// <summary>
        /// Port 0 makes the OS pick a free loopback port. The listener is stopped so the node can
        /// bind it, though another process could take the port in between.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void MaxPluginEventGoesToTheTechArtCompartmentWithThePluginsName()
        {
            TelemetryClient client;
            using (var root = new ToolsBranchRoot())
            {
                client = TelemetryClientFactory.Create3DsMaxAppTelemetryClient(
                    typeof(TelemetryClientFactory).Assembly, root.Config);
            }
            // ServiceAddress is overridden after the client is created, so events go to the test
            // node rather than the configured address.
            client.Config.ServiceAddress = _node.Address;

            client.TrackEvent("RigExported");
            // Flush is called before the search so the event has been handed on by the time the
            // index is queried.
            client.Flush();

            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // UploadString sends a POST. The body is a match query on the event name.
                string response = web.UploadString(new Uri(_node.Address, "telemetry_techart_incoming/_search"),
                                                   "{\"query\":{\"match\":{\"name\":\"RigExported\"}}}");
                // Single asserts that exactly one hit came back. The checks then read the
                // application id, the Studio and IsPackaged properties, which are stored as
                // strings, and a sequenceId of 1.
                JObject source = (JObject)JObject.Parse(response)["hits"]["hits"].Single()["_source"];
                Assert.Equal("Telemetry", (string)source["context"]["application"]["id"]);
                Assert.Equal("northwind", (string)source["properties"]["Studio"]);
                Assert.Equal("False", (string)source["properties"]["IsPackaged"]);
                Assert.Equal(1, (long)source["sequenceId"]);
            }
        }
    }
}
