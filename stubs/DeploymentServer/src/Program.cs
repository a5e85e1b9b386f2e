// Stand-in for the deployment server program: hosts the deployment services on the server that the tools
// configuration's etc/services/Deployment.xml names (its default server, or the one given with
// -deployment-server), until the process is stopped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.Deployment;
using LORVIVIO.Services.Configuration.ServiceModel;

namespace DeploymentServer
{
    /// <summary>
    /// Starts and stops the stand-in deployment server.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Opens a host for each service type on a server from Deployment.xml (a service type
        /// whose contracts the server does not configure is left out); disposing the result
        /// closes them.
        /// </summary>
        public static RunningServer Start(IServer server, ILog log)
        {
            List<ServiceHost> hosts = new List<ServiceHost>();
            foreach (Type serviceType in new[] { typeof(DeploymentAdminService), typeof(DeploymentQueryService), typeof(DeploymentVersionService) })
            {
                bool configured = serviceType.GetInterfaces()
                    .Where(i => i.IsDefined(typeof(ServiceContractAttribute), false))
                    .All(i => server.GetService(i) != null);
                if (!configured)
                    continue;

                ConfigServiceHost host = new ConfigServiceHost(serviceType, server, log);
                host.Open();
                hosts.Add(host);
            }
            return new RunningServer(hosts);
        }

        public static int Main(string[] args)
        {
            int serverOption = Array.IndexOf(args, "-deployment-server");
            String serverName = (serverOption >= 0 && serverOption + 1 < args.Length) ? args[serverOption + 1] : null;

            IServicesConfig<IDatabaseServer> config = new DeploymentServiceConfig(new ToolsConfig());
            IDatabaseServer server = serverName == null ? config.DefaultServer : config.GetServerByName(serverName);
            if (server == null)
            {
                Console.Error.WriteLine("Deployment.xml has no server named '{0}'.", serverName);
                return 1;
            }

            ILog log = LogFactory.CreateUniversalLog("DeploymentServer");
            using (RunningServer running = Start(server, log))
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                foreach (ServiceEndpoint endpoint in running.Hosts.SelectMany(h => h.Description.Endpoints))
                    Console.WriteLine("Listening: {0} ({1})", endpoint.Address, endpoint.Contract.Name);

                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }

    /// <summary>
    /// The open hosts of the stand-in server.
    /// </summary>
    public sealed class RunningServer : IDisposable
    {
        public RunningServer(IList<ServiceHost> hosts)
        {
            this.Hosts = hosts;
        }

        public IList<ServiceHost> Hosts { get; }

        /// <summary>
        /// Closes the hosts.
        /// </summary>
        public void Dispose()
        {
            foreach (ServiceHost host in this.Hosts)
                host.CloseOrAbort();
        }
    }
}
