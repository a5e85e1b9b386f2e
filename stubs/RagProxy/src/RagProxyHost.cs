// Stand-in for the game and its RAG proxy: starts and stops the proxy's and the game's services.
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Rag.Contracts.Data;
using LORVIVIO.Rag.Contracts.Services;

namespace RagProxy
{
    /// <summary>
    /// One RAG proxy with one game connected to it, at the addresses LORVIVIO.Rag.Clients uses:
    /// the proxy's services at net.tcp://host:ProxyPort/&lt;Service&gt;.svc, the game's at
    /// net.tcp://host:ServicesPort/&lt;Service&gt;.svc, and the same paths over named pipes
    /// (net.pipe://host/&lt;Service&gt;.svc and net.pipe://host/ServicesPort/&lt;Service&gt;.svc) where
    /// the runtime has them: Mono's WCF has no named-pipe client channels, so on Mono only TCP is
    /// served. The game's REST interface is at http://host:RestPort/.
    /// </summary>
    public class RagProxyHost : IDisposable
    {
        private readonly ServiceHost _proxyHost;
        private readonly ServiceHost _gameHost;
        private readonly GameRestServer _rest;

        public RagProxyHost(RagProxySettings settings)
        {
            Settings = settings;
            Widgets = new WidgetStore();
            Game = new GameService(Widgets);
            Connection = new GameConnection()
            {
                GameIP = settings.HostAddress,
                RagProxyIP = settings.HostAddress,
                ServicesPort = settings.ServicesPort,
                Platform = settings.Platform,
                ExecutableName = settings.ExecutableName,
                BuildConfig = settings.BuildConfig,
                ConnectedAt = DateTime.UtcNow,
                DefaultConnection = true
            };
            Connections = new ConnectionService(Connection);

            bool pipes = (Type.GetType("Mono.Runtime") == null);
            String host = settings.HostAddress.ToString();

            // Each host's endpoints share one binding of each kind, so they share one listener.
            _proxyHost = new ServiceHost(Connections);
            Binding[] bindings = { new NetTcpBinding(), new NetNamedPipeBinding() };
            AddEndpoints(_proxyHost, bindings, typeof(IConnectionService), "ConnectionService", host, settings.ProxyPort, null, pipes);
            AddEndpoints(_proxyHost, bindings, typeof(IConnectionSubscriptionService), "ConnectionSubscriptionService", host, settings.ProxyPort, null, pipes);

            _gameHost = new ServiceHost(Game);
            bindings = new Binding[] { new NetTcpBinding(), new NetNamedPipeBinding() };
            String pipeFolder = settings.ServicesPort.ToString();
            AddEndpoints(_gameHost, bindings, typeof(IWidgetService), "WidgetService", host, settings.ServicesPort, pipeFolder, pipes);
            AddEndpoints(_gameHost, bindings, typeof(IConsoleService), "ConsoleService", host, settings.ServicesPort, pipeFolder, pipes);
            AddEndpoints(_gameHost, bindings, typeof(IInputService), "InputService", host, settings.ServicesPort, pipeFolder, pipes);

            _proxyHost.Open();
            _gameHost.Open();
            _rest = new GameRestServer(settings.HostAddress, settings.RestPort);
        }

        public RagProxySettings Settings { get; private set; }

        /// <summary>
        /// The one game listed.
        /// </summary>
        public GameConnection Connection { get; private set; }

        public ConnectionService Connections { get; private set; }
        public GameService Game { get; private set; }
        public WidgetStore Widgets { get; private set; }

        public GameRestServer Rest
        {
            get { return (_rest); }
        }

        /// <summary>
        /// Tells subscribers the game has gone, then closes every service.
        /// </summary>
        public void Dispose()
        {
            Connections.DisconnectGame();
            _rest.Dispose();
            Close(_gameHost);
            Close(_proxyHost);
        }

        private static void AddEndpoints(ServiceHost serviceHost, Binding[] bindings, Type contract, String service, String host, Int32 port, String pipeFolder, bool pipes)
        {
            serviceHost.AddServiceEndpoint(contract, bindings[0], String.Format("net.tcp://{0}:{1}/{2}.svc", host, port, service));
            if (pipes)
            {
                String folder = (pipeFolder == null ? String.Empty : pipeFolder + "/");
                serviceHost.AddServiceEndpoint(contract, bindings[1], String.Format("net.pipe://{0}/{1}{2}.svc", host, folder, service));
            }
        }

        private static void Close(ServiceHost serviceHost)
        {
            if (serviceHost.State == CommunicationState.Faulted)
            {
                serviceHost.Abort();
            }
            else
            {
                serviceHost.Close();
            }
        }
    }
}
