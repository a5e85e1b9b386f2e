/*
 * Integration tests that host the level and map section services on loopback HTTP ports over a
 * real MySQL-compatible database, and drive them through the client classes. Server() picks the
 * configured "iis" server and makes sure its database exists. FreeAddress finds an unused loopback
 * port, and Open builds and opens a host with a basic HTTP endpoint. Each test opens its hosts,
 * talks to them through clients and closes the hosts in a finally block. The other test classes
 * reuse Server and FreeAddress, so both are internal static, and every test uses a fresh GUID
 * identifier so runs can share one database without colliding.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Transactions;
using MySql.Data.MySqlClient;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Services;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// The server's game asset services hosted on 127.0.0.1 over the MariaDB database of the
    /// toolsroot's "iis" statistics server, called through the service clients.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class GameAssetServiceTests
    {
        #region Set-up
        /// <summary>
        /// The server every test of this run uses: the server's context is made once per process.
        /// </summary>
        internal static IServer Server()
        {
            // Stops the test at once if the tools root configuration is missing, instead of
            // failing later inside the server lookup.
            Assert.NotNull(ToolsRoot.Config);
            // Every caller gets the same configured server entry, so all the statistics server
            // tests here share one database.
            IServer server = new StatisticsConfig().Servers["iis"];
            // Under Mono a net.tcp listener leaves its completed transaction scope on the thread that opened it, which
            // the connection would trip over: the server's own calls suppress it the same way.
            using (new TransactionScope(TransactionScopeOption.Suppress))
            using (MySqlConnection connection = new MySqlConnection(String.Format(
                "Server={0};Uid={1};Pwd={2};SslMode=None;AutoEnlist=false", server.DatabaseLocation, server.DatabaseUsername, server.DatabasePassword)))
            using (MySqlCommand command = new MySqlCommand("CREATE DATABASE IF NOT EXISTS " + server.DatabaseName, connection))
            {
                // The connection string names no database, so the CREATE can run before the
                // database exists; AutoEnlist=false keeps the connection out of any ambient
                // transaction.
                connection.Open();
                // IF NOT EXISTS means only the first call against a fresh server creates the
                // database, and every later call does nothing. The name is appended as-is, so it
                // must be a plain identifier.
                command.ExecuteNonQuery();
            }

            return server;
        }

        internal static Uri FreeAddress(string name)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // LocalEndpoint holds the assigned port only after Start has bound the socket.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // Stopping frees the port so the service host can bind it next.
            probe.Stop();
            return new Uri(String.Format("http://127.0.0.1:{0}/{1}", port, name));
        }

        /// <summary>
        /// Hosts the given service instance at the address with a basic HTTP endpoint for TContract
        /// and returns the host already opened; the caller owns it and must Close it.
        /// </summary>
        private static ServiceHost Open<TContract>(ServiceBase service, Uri address)
        {
            ServiceHost host = new ConfigServiceHost(service, address);
            // Exact host name comparison makes the endpoint match requests only for the host
            // written in the address, 127.0.0.1.
            host.AddServiceEndpoint(typeof(TContract), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, address);
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            // Exception details in faults let the tests see the server's error text; the HTTP help
            // page is turned off.
            debug.IncludeExceptionDetailInFaults = true;
            debug.HttpHelpPageEnabled = false;
            host.Open();
            return host;
        }
        #endregion // Set-up

        [Fact]
        public void LevelAndMapSectionStoredThroughTheServiceAreQueriedBack()
        {
            OwnThread.Run(() =>
            {
                IServer server = Server();
                // The N format gives 32 hex digits with no dashes, and a new value keeps this
                // run's rows apart from earlier runs in the shared database.
                string id = Guid.NewGuid().ToString("N");
                Uri levelAddress = FreeAddress("Level.svc");
                Uri sectionAddress = FreeAddress("MapSection.svc");
                // Each service gets its own port and host, and the finally block closes both
                // whatever the assertions do.
                ServiceHost levelHost = Open<ILevelService>(new LevelService(server), levelAddress);
                ServiceHost sectionHost = Open<IMapSectionService>(new MapSectionService(server), sectionAddress);
                try
                {
                    using (LevelClient levels = new LevelClient(new BasicHttpBinding(), new EndpointAddress(levelAddress), false))
                    using (MapSectionClient sections = new MapSectionClient(new BasicHttpBinding(), new EndpointAddress(sectionAddress), false))
                    {
                        // The same identifier is stored as a level and as a map section, and each
                        // is read back from its own service.
                        levels.PutAsset(id, new LevelDto { Identifier = id, Name = "testbed", Description = "test level", LevelIdx = 3 });
                        sections.PutAsset(id, new MapSectionDto { Identifier = id, Name = "downtown_01" });

                        LevelDto level = levels.GetByIdentifier(id);
                        Assert.Equal("testbed", level.Name);
                        Assert.Equal("test level", level.Description);
                        // LevelIdx comes back unsigned, so the expected value is written 3u.
                        Assert.Equal(3u, level.LevelIdx);
                        // GetAll returns every stored section, so Single filters by this run's
                        // identifier; it fails if the section is missing or was stored twice.
                        Assert.Equal("downtown_01", sections.GetAll().Items.Single(section => section.Identifier == id).Name);

                        // A second put of the same identifier updates the stored level.
                        levels.PutAsset(id, new LevelDto { Identifier = id, Name = "testbed_v2" });
                        // Single here also proves that the second put did not add a second level
                        // for the identifier.
                        Assert.Equal("testbed_v2", levels.GetAll().Items.Single(item => item.Identifier == id).Name);
                    }
                }
                finally
                {
                    levelHost.Close();
                    sectionHost.Close();
                }
            });
        }

        [Fact]
        public void UnknownIdentifierFaultsAndDeletedAssetIsGone()
        {
            OwnThread.Run(() =>
            {
                IServer server = Server();
                string id = Guid.NewGuid().ToString("N");
                Uri address = FreeAddress("Level.svc");
                ServiceHost host = Open<ILevelService>(new LevelService(server), address);
                try
                {
                    using (LevelClient levels = new LevelClient(new BasicHttpBinding(), new EndpointAddress(address), false))
                    {
                        // Asking for an identifier that was never stored must fault; ThrowsAny
                        // also accepts subclasses of FaultException, such as typed faults.
                        Assert.ThrowsAny<FaultException>(() => levels.GetByIdentifier(id));
                        // Abort ends the client without the close exchange before the using block
                        // disposes it, and a new client is made for the steps that follow.
                        levels.Abort();
                    }

                    using (LevelClient levels = new LevelClient(new BasicHttpBinding(), new EndpointAddress(address), false))
                    {
                        levels.PutAsset(id, new LevelDto { Identifier = id, Name = "gone" });
                        levels.DeleteAsset(id);
                        // Checking GetAll shows that the delete removed the level from the
                        // listing, not just from the lookup by identifier.
                        Assert.DoesNotContain(levels.GetAll().Items, item => item.Identifier == id);
                    }
                }
                finally
                {
                    host.Close();
                }
            });
        }
    }
}
