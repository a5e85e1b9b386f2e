/*
 * Runs the telemetry client against a local search node and queries the node's indexes over HTTP
 * to see what arrived. The node is started on a free loopback port for each test and disposed
 * after it. Events go in through TrackEvent and are sent by Flush or by disposing the channel.
 * They are stored in an index named from the compartment key. The tests cover a config file picked
 * up from the program folder with initialisers, rejected items and unreachable servers reported to
 * a logger, events dropped for lack of a compartment key, and buffered events sent on disposal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORVIVIO.Tests.Telemetry
{
    using ElasticsearchServer;
    using LORVIVIO.Telemetry;
    using LORVIVIO.Telemetry.Extensibility;
    using LORVIVIO.Telemetry.Logging;

    public class TelemetryClientTests : IDisposable
    {
        private readonly Node _node = new Node(FreePort());

        public TelemetryClientTests()
        {
            _node.Start();
        }

        public void Dispose()
        {
            _node.Dispose();
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused port, and the listener is stopped at
            // once so the port is free again. It then serves either as the node's port or as an
            // address nothing listens on.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private JArray Search(string index, string query)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                string response = web.UploadString(new Uri(_node.Address, index + "/_search"), query);
                // The search response lists the matching documents under hits.hits, and each one
                // carries the stored document under _source.
                return (JArray)JObject.Parse(response)["hits"]["hits"];
            }
        }

        /// <summary>
        /// Collects every message the client reports, so tests can assert on their MessageIds.
        /// </summary>
        private sealed class ListLogger : ITelemetrySystemLogger
        {
            public readonly List<LogMessage> Messages = new List<LogMessage>();

            public void HandleMessage(LogMessage message)
            {
                Messages.Add(message);
            }
        }

        [Fact]
        public void TrackedEventIsFlushedIntoTheCompartmentsIndex()
        {
            // The client's default config is the Telemetry.config beside the program.
            string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Telemetry.config");
            // The config names the compartment Tools and points at the node. It adds a sequence-id
            // initialiser and a user-context initialiser, and these are what supply sequenceId and
            // context.user.id in the stored document.
            File.WriteAllText(configPath,
                "<Telemetry><CompartmentKey>Tools</CompartmentKey><ServiceAddress>" + _node.Address + "</ServiceAddress>" +
                "<Initialisers><Initialiser Type=\"LORVIVIO.Telemetry.Initialisers.SequenceIdPropertyInitialiser\" />" +
                "<Initialiser Type=\"LORVIVIO.Telemetry.Initialisers.UserContextInitialiser\" /></Initialisers></Telemetry>");
            try
            {
                var client = new TelemetryClient();
                // Properties set on the client are merged with the event's own, so the stored
                // properties hold both Studio and Map.
                client.Properties["Studio"] = "North";
                client.TrackEvent("ExportStarted", new Dictionary<string, string> { { "Map", "downtown" } },
                                  new Dictionary<string, double> { { "Seconds", 2.5 } });
                // Flush sends the buffered event now, so the search below can find it.
                client.Flush();
            }
            finally
            {
                File.Delete(configPath);
            }

            // The index name is telemetry_, then the compartment key in lower case, then
            // _incoming, so Tools gives telemetry_tools_incoming. Single fails if the event was
            // stored twice or not at all.
            JObject source = (JObject)Search("telemetry_tools_incoming", "{\"query\":{\"match\":{\"name\":\"ExportStarted\"}}}")
                .Single()["_source"];
            Assert.Equal(1, (long)source["sequenceId"]);
            Assert.Equal(Environment.UserName, (string)source["context"]["user"]["id"]);
            Assert.Equal("downtown", (string)source["properties"]["Map"]);
            Assert.Equal("North", (string)source["properties"]["Studio"]);
            Assert.Equal(2.5, (double)source["metrics"]["Seconds"]);
            // The compartment key chooses the index but is not stored in the document's context.
            Assert.Null(source["context"]["compartmentKey"]);
        }

        [Fact]
        public void ItemsTheServerRejectsAndUnreachableServersAreLogged()
        {
            var logger = new ListLogger();
            // The test changes this same config object later and expects the client to use the new
            // key and address for the next event it tracks.
            var config = new TelemetryConfig { CompartmentKey = "Map Tools", ServiceAddress = _node.Address, Logger = logger };
            var client = new TelemetryClient(config);
            client.TrackEvent("Rejected");
            client.Flush();

            // An index name may not hold a space: the item fails, the bulk request itself does not.
            LogMessage rejected = logger.Messages.Single();
            Assert.Equal(5, rejected.MessageId);
            // The key is put in lower case but its space is kept, which gives telemetry_map
            // tools_incoming.
            Assert.Contains("Index: telemetry_map tools_incoming", rejected.Message);

            config.CompartmentKey = "tools";
            // A port that was found free and then released has no listener, so the send cannot
            // connect. For this the test expects message id 2 and no stored documents.
            config.ServiceAddress = new Uri("http://127.0.0.1:" + FreePort() + "/");
            client.TrackEvent("Unsent");
            client.Flush();
            Assert.Equal(2, logger.Messages.Last().MessageId);
            // _all searches every index, so an empty result shows that neither event was stored
            // anywhere.
            Assert.Empty(Search("_all", "{\"query\":{\"match_all\":{}}}"));
        }

        [Fact]
        public void EventWithoutCompartmentKeyIsDroppedWithAWarning()
        {
            var logger = new ListLogger();
            var client = new TelemetryClient(new TelemetryConfig { ServiceAddress = _node.Address, Logger = logger });
            client.TrackEvent("NoCompartment");
            client.Flush();

            // Without a compartment key the event produces exactly one message, with id 3, and
            // nothing reaches the node.
            Assert.Equal(3, logger.Messages.Single().MessageId);
            Assert.Empty(Search("_all", "{\"query\":{\"match_all\":{}}}"));
        }

        [Fact]
        public void EventStillBufferedIsSentWhenTheChannelIsDisposed()
        {
            var config = new TelemetryConfig { CompartmentKey = "tools", ServiceAddress = _node.Address };
            // There is no Flush here, so the event is still buffered when config.Channel is
            // disposed. The search below finds it only because disposal sends what remains.
            new TelemetryClient(config).TrackEvent("ExportFinished");
            config.Channel.Dispose();

            JArray hits = Search("telemetry_tools_incoming", "{\"query\":{\"match_all\":{}}}");
            Assert.Equal("ExportFinished", (string)hits.Single()["_source"]["name"]);
        }
    }
}
