using System;
using System.Net;
using System.Net.Sockets;
using RagProxy;
using Xunit;

namespace LORVIVIO.Tests.RagClients
{
    /// <summary>
    /// One game and RAG proxy stand-in for the tests that talk to the game. It listens on
    /// 127.0.0.2, another loopback address: RagClientFactory uses named pipes for 127.0.0.1, and
    /// Mono's WCF has no named-pipe client channel, so the tests take the factory's TCP path.
    /// </summary>
    public sealed class RagProxyFixture : IDisposable
    {
        public static readonly IPAddress Address = IPAddress.Parse("127.0.0.2");

        public RagProxyFixture()
        {
            Host = new RagProxyHost(new RagProxySettings() { HostAddress = Address, ServicesPort = FreePort() });
        }

        public RagProxyHost Host { get; private set; }

        public void Dispose()
        {
            Host.Dispose();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(Address, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [CollectionDefinition("RagProxy")]
    public class RagProxyCollection : ICollectionFixture<RagProxyFixture>
    {
    }
}
