using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace LORVIVIO.Rag.Clients
{

    /// <summary>
    /// Builds clients for the proxy and for each game connection. A loopback address or this
    /// machine's own address uses named pipes, and any other address uses TCP. The caller owns each
    /// returned client and has to close it.
    /// </summary>
    public static class RagClientFactory
    {
        #region Fields

        private static readonly IPAddress _localIP;
        #endregion // Fields

        #region Constructor(s)

        static RagClientFactory()
        {
            // The address is resolved once per process. If the machine's address changes
            // afterwards, the new address is treated as remote and gets TCP.
            _localIP = IPAddressExtensions.GetLocalIPAddress();
        }

        #endregion // Constructor(s)

        #region Factory Methods

        #region ConnectionService

        /// <summary>
        /// Gets all the available game connections.
        /// </summary>
        /// <returns>All available game connections.</returns>
        public static IEnumerable<GameConnection> GetGameConnections()
        {
            // With no address given, the local proxy is queried, which by the rule below means a
            // named pipe.
            return (GetGameConnections(IPAddress.Loopback));
        }

        /// <summary>
        /// Gets all the available game connections.
        /// </summary>
        /// <param name="proxyAddress">The proxy address...</param>
        /// <returns>All available game connections.</returns>
        public static IEnumerable<GameConnection> GetGameConnections(String proxyAddress)
        {
            if (proxyAddress == null)
            {
                throw new ArgumentNullException("proxyAddress");
            }

            // This expects dotted-quad text, and anything that does not split into exactly four
            // parts is rejected below.
            String[] splittedAddress = proxyAddress.Split(new Char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (splittedAddress.Length != 4)
            {
                throw new ArgumentException("proxyAddress is not a valid IP address.");
            }

            Byte[] ipBytes = new Byte[4];
            for (Int32 i = 0; i < 4; i++)
            {
                // Each part must parse as 0 to 255. A part of "256" throws OverflowException, and
                // non-digits throw FormatException.
                ipBytes[i] = Byte.Parse(splittedAddress[i]);
            }
            return (GetGameConnections(new IPAddress(ipBytes)));
        }

        /// <summary>
        /// Gets all the available game connections.
        /// </summary>
        /// <param name="proxyAddress">The proxy address...</param>
        /// <returns>All available game connections.</returns>
        public static IEnumerable<GameConnection> GetGameConnections(IPAddress proxyAddress)
        {
            // The proxy's own services use port 15050 over TCP. Named-pipe addresses leave the
            // port out.
            EndpointAddress endpointAddress = CreateEndpointAddress(proxyAddress, 15050, "ConnectionService");
            Binding binding = CreateDefaultBinding(proxyAddress);
            ConnectionClient client = null;

            try
            {
                client = new ConnectionClient(binding, endpointAddress);
                return (client.GetGameConnections());
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            finally
            {
                // Close throws on a faulted channel, so a faulted client is aborted instead.
                if (client.State == CommunicationState.Faulted)
                {
                    client.Abort();
                }
                else
                {
                    client.Close();
                }
            }
        }
        #endregion // ConnectionService
        #region ConnectionSubscriptionService

        /// <summary>
        /// Creates a new connection subscription client for the local proxy.
        /// </summary>
        /// <param name="callbackInstance">The instance that receives the connection events.</param>
        /// <returns>A new connection subscription client.</returns>
        public static ConnectionSubscriptionClient CreateConnectionSubscriptionClient(IConnectionEvents callbackInstance)
        {
            return (CreateConnectionSubscriptionClient(IPAddress.Loopback, callbackInstance));
        }

        /// <summary>
        /// Creates a new connection subscription client for the specified proxy.
        /// </summary>
        /// <param name="proxyAddress">The proxy address...</param>
        /// <param name="callbackInstance">The instance that receives the connection events.</param>
        /// <returns>A new connection subscription client.</returns>
        public static ConnectionSubscriptionClient CreateConnectionSubscriptionClient(IPAddress proxyAddress, IConnectionEvents callbackInstance)
        {
            EndpointAddress endpointAddress = CreateEndpointAddress(proxyAddress, 15050, "ConnectionSubscriptionService");
            // Unlimited timeouts keep the subscription channel open however long the proxy goes
            // without sending an event.
            Binding binding = CreateInfiniteBinding(proxyAddress);
            return (new ConnectionSubscriptionClient(callbackInstance, binding, endpointAddress));
        }
        #endregion // ConnectionSubscriptionService

        #region WidgetService

        /// <summary>
        /// Creates a new widget client that is binded to the specified game connection.
        /// </summary>
        /// <param name="connection">The game connection to bind the new widget client to.</param>
        /// <returns>A new widget client binded to the specified game connection.</returns>
        public static WidgetClient CreateWidgetClient(GameConnection connection)
        {
            // Game services sit on the connection's own ServicesPort at its RagProxyIP, not on the
            // proxy's fixed port.
            EndpointAddress endpointAddress = CreateRagServiceEndpointAddress(connection.RagProxyIP, connection.ServicesPort, "WidgetService");
            return (new WidgetClient(CreateDefaultBinding(connection.RagProxyIP), endpointAddress));
        }
        #endregion // WidgetService

        #region ConsoleService

        /// <summary>
        /// Creates a new console client that is binded to the specified game connection.
        /// </summary>
        /// <param name="connection">The game connection to bind the new console client to.</param>
        /// <returns>A new console client binded to the specified game connection.</returns>
        public static ConsoleClient CreateConsoleClient(GameConnection connection)
        {
            EndpointAddress endpointAddress = CreateRagServiceEndpointAddress(connection.RagProxyIP, connection.ServicesPort, "ConsoleService");
            return (new ConsoleClient(CreateDefaultBinding(connection.RagProxyIP), endpointAddress));
        }
        #endregion // ConsoleService

        #region InputService

        /// <summary>
        /// Creates a new input client that is binded to the specified game connection.
        /// </summary>
        /// <param name="connection">The game connection to bind the new input client to.</param>
        /// <returns>A new input client binded to the specified game connection.</returns>
        public static InputClient CreateInputClient(GameConnection connection)
        {
            EndpointAddress endpointAddress = CreateRagServiceEndpointAddress(connection.RagProxyIP, connection.ServicesPort, "InputService");
            return (new InputClient(CreateDefaultBinding(connection.RagProxyIP), endpointAddress));
        }
        #endregion // InputService
        #endregion // Factory Methods

        #region Private Methods

        /// <summary>
        /// Create a endpoint address.
        /// </summary>
        /// <param name="proxyAddress"></param>
        /// <param name="tcpPort"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        private static EndpointAddress CreateEndpointAddress(IPAddress proxyAddress, Int32 tcpPort, String service)
        {
            if (proxyAddress.Equals(IPAddress.Loopback) || proxyAddress.Equals(_localIP))
            {
                return (new EndpointAddress(String.Format("net.pipe://{0}/{1}.svc", proxyAddress, service)));
            }
            else
            {
                return (new EndpointAddress(String.Format("net.tcp://{0}:{1}/{2}.svc", proxyAddress, tcpPort, service)));
            }
        }

        /// <summary>
        /// Create a endpoint address.
        /// </summary>
        /// <param name="proxyAddress"></param>
        /// <param name="port"></param>
        /// <param name="service"></param>
        /// <returns></returns>
        private static EndpointAddress CreateRagServiceEndpointAddress(IPAddress proxyAddress, Int32 port, String service)
        {
            if (proxyAddress.Equals(IPAddress.Loopback) || proxyAddress.Equals(_localIP))
            {
                // Named pipes have no port, so the port becomes a path segment. For example, port
                // 1234 with "WidgetService" gives the path /1234/WidgetService.svc.
                return (new EndpointAddress(String.Format("net.pipe://{0}/{1}/{2}.svc", proxyAddress, port, service)));
            }
            else
            {
                return (new EndpointAddress(String.Format("net.tcp://{0}:{1}/{2}.svc", proxyAddress, port, service)));
            }
        }

        /// <summary>
        /// Create a client binding.
        /// </summary>
        /// <param name="proxyAddress"></param>
        /// <returns></returns>
        private static Binding CreateDefaultBinding(IPAddress proxyAddress)
        {
            // This is the same local test used for the endpoint addresses, so a net.pipe address
            // always gets NetNamedPipeBinding and a net.tcp address always gets NetTcpBinding.
            if (proxyAddress.Equals(IPAddress.Loopback) || proxyAddress.Equals(_localIP))
            {
                return (new NetNamedPipeBinding());
            }
            else
            {
                return (new NetTcpBinding());
            }
        }

        /// <summary>
        /// Create a client binding.
        /// </summary>
        /// <param name="proxyAddress"></param>
        /// <returns></returns>
        private static Binding CreateInfiniteBinding(IPAddress proxyAddress)
        {
            // TimeSpan.MaxValue stands for no limit on how long the channel may wait without
            // receiving anything.
            TimeSpan ts = TimeSpan.MaxValue;
            if (proxyAddress.Equals(IPAddress.Loopback) || proxyAddress.Equals(_localIP))
            {
                return (new NetNamedPipeBinding() { ReceiveTimeout = ts });
            }
            else
            {
                // TCP also sets the reliable-session inactivity timeout, so an idle session is not
                // dropped there either.
                return (new NetTcpBinding() { ReceiveTimeout = ts, ReliableSession = { InactivityTimeout = ts } });
            }
        }
        #endregion // Private Methods

    } // RagClientFactory

} // LORVIVIO.Rag.Clients namespace
