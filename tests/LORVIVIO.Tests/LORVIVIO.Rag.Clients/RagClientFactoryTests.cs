/*
 * Checks that RagClientFactory lists the game behind the proxy that RagProxyFixture hosts, and
 * that a widget client from it reads and writes values by path and by id. Each value is checked
 * through the client and, where shown, in the fixture host's own widget store. The fixture is
 * shared across the "RagProxy" collection, so these tests see the same host and widgets as other
 * tests in that collection.
 */
using System;
using System.Linq;
using LORVIVIO.Rag.Clients;
using LORVIVIO.Rag.Contracts.Data;
using Xunit;

namespace LORVIVIO.Tests.RagClients
{
    [Collection("RagProxy")]
    public class RagClientFactoryTests
    {
        /// <summary>
        /// Shared collection fixture that xUnit hands in through the constructor; it owns the host
        /// whose connection and widgets are compared against.
        /// </summary>
        private readonly RagProxyFixture _proxy;

        public RagClientFactoryTests(RagProxyFixture proxy)
        {
            _proxy = proxy;
        }

        [Fact]
        public void ListsTheGameAndWritesAndReadsItsWidgets()
        {
            // Single asserts that the proxy lists exactly one game, and that game must equal the
            // connection the fixture host announces.
            GameConnection connection = RagClientFactory.GetGameConnections(RagProxyFixture.Address.ToString()).Single();
            Assert.Equal(_proxy.Host.Connection, connection);
            Assert.Equal("Win64", connection.Platform);

            // dynamic: the clients' WCF base types are not referenced here.
            dynamic client = RagClientFactory.CreateWidgetClient(connection);
            try
            {
                client.WriteIntWidget("Debug/Frames/Limit", 30);
                client.WriteStringWidget("Debug/Name", "north");

                Assert.Equal(30, (int)client.ReadIntWidget("Debug/Frames/Limit"));
                Assert.Equal("north", (string)client.ReadStringWidget("Debug/Name"));
                // Reading the host's store directly shows the write reached the game side and not
                // only the client.
                Assert.Equal(30, _proxy.Host.Widgets.Read("Debug/Frames/Limit"));
            }
            finally
            {
                // Closing in finally releases the client even when an assertion above throws.
                client.Close();
            }
        }

        [Fact]
        public void IdOverloadsReachTheSameWidgetAsPaths()
        {
            GameConnection connection = RagClientFactory.GetGameConnections(RagProxyFixture.Address.ToString()).Single();
            dynamic client = RagClientFactory.CreateWidgetClient(connection);
            try
            {
                client.WriteFloatWidget("Camera/Fov", 45.0f);
                // The id is looked up for the path just written, so a write through the id must
                // change what a path read of "Camera/Fov" returns.
                uint id = (uint)client.GetWidgetId("Camera/Fov");

                client.WriteFloatWidget(id, 60.0f);

                Assert.Equal(60.0f, (float)client.ReadFloatWidget("Camera/Fov"));
                Assert.Equal("Camera/Fov", (string)client.GetWidgetPath(id));
            }
            finally
            {
                client.Close();
            }
        }

        [Fact]
        public void ProxyAddressMustBeFourParts()
        {
            // "127.0.2" has three dotted parts instead of four, so the factory throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => RagClientFactory.GetGameConnections("127.0.2"));
        }
    }
}
