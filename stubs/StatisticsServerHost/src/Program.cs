// Stand-in for the web server (IIS) that hosts the statistics server's services: for every service class of
// LORVIVIO.Statistics.Server (a class implementing a [ServiceContract] interface) it does what the site does for
// its .svc file, creating the host through the site's ConfigServiceHostFactory (LORVIVIO.Statistics.IISHost
// LocalSite) at http://address:port/<Name>.svc on the statistics server that App.config's "server" setting names,
// and the Vertica data and report services (LORVIVIO.Statistics.VerticaServices) on that server's Vertica server,
// and keeps them open until the process is stopped.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.IISHost;
using LORVIVIO.Statistics.Server.Services;

namespace StatisticsServerHost
{
    /// <summary>
    /// Starts and stops the statistics server's service hosts.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Every open service keeps pool threads waiting on its listener: the pool starts with as many threads as a
            // web server's does, else a request waits until the pool has grown past them.
            ThreadPool.SetMinThreads(100, 100);
            IStatisticsConfig config = new StatisticsConfig();
            String serverName = ConfigurationManager.AppSettings["server"];
            IServer server;
            if (serverName == null)
            {
                server = config.DefaultServer;
            }
            else if (!config.Servers.TryGetValue(serverName, out server))
            {
                Console.Error.WriteLine("statistics.xml has no server named '{0}'.", serverName);
                return 1;
            }

            Uri site = new UriBuilder(Uri.UriSchemeHttp, server.Address, (int)server.Port).Uri;
            List<ServiceHost> hosts = new List<ServiceHost>();
            int failed = 0;
            try
            {
                foreach (Type serviceType in ServiceTypes(typeof(ServiceBase).Assembly))
                {
                    // The .svc file of a service is named after its class, without the "Service" suffix.
                    String name = serviceType.Name.EndsWith("Service") ? serviceType.Name.Substring(0, serviceType.Name.Length - 7) : serviceType.Name;
                    Uri address = new Uri(site, name + ".svc");
                    try
                    {
                        hosts.Add(LocalSite.Open(serviceType, address));
                        Console.WriteLine("Listening: {0}", address);
                    }
                    catch (Exception ex)
                    {
                        // The web server activates each .svc on its own: one that fails leaves the others running.
                        Console.Error.WriteLine("{0} failed to start: {1}", address, ex.GetBaseException().Message);
                        failed++;
                    }
                }

                // The same web server hosts the Vertica data and report services (142) on the server's Vertica server.
                try
                {
                    foreach (ServiceHost host in LORVIVIO.Statistics.VerticaServices.Service.VerticaServiceHost.Start(server.VerticaServer))
                    {
                        hosts.Add(host);
                        Console.WriteLine("Listening: {0}", host.BaseAddresses[0]);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Vertica services failed to start: {0}", ex.GetBaseException().Message);
                    failed++;
                }

                if (hosts.Count == 0)
                {
                    return 1;
                }

                using (ManualResetEvent stop = new ManualResetEvent(false))
                {
                    Console.WriteLine("{0} services of statistics server '{1}' running ({2} failed); Ctrl+C stops them.", hosts.Count, server.Name, failed);
                    Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                    stop.WaitOne();
                }
            }
            finally
            {
                foreach (ServiceHost host in hosts)
                {
                    if (host.State == CommunicationState.Opened)
                        host.Close();
                    else
                        host.Abort();
                }
            }
            return 0;
        }

        /// <summary>
        /// The service classes of the server assembly: concrete classes that implement a service contract.
        /// </summary>
        private static IEnumerable<Type> ServiceTypes(Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(type => type.IsClass && type.IsPublic && !type.IsAbstract && !type.IsGenericTypeDefinition)
                .Where(type => type.GetInterfaces().Any(contract => contract.IsDefined(typeof(ServiceContractAttribute), false)))
                .OrderBy(type => type.Name);
        }
    }
}
