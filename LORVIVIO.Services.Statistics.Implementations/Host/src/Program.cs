using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;
using LORVIVIO.Services.Configuration.Statistics;
using LORVIVIO.Services.Statistics.Implementations;

namespace LORVIVIO.Services.Statistics.Host
{
    /// <summary>
    /// Does the web server's part for the tool-statistics services: opens a service host for each
    /// of them on a statistics server (as the .svc files would), through
    /// <see cref="StatisticsServiceHostFactory"/>, and nothing more.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// StatisticsServiceHost.exe [server]: hosts the services on the named server of the
        /// statistics services configuration (its default server when none is named) until Enter.
        /// </summary>
        public static int Main(string[] args)
        {
            StatisticsConfig config = new StatisticsConfig(new ToolsConfig());
            IStatisticsServer server = (args.Length > 0) ? config.GetServerByName(args[0]) : config.DefaultServer;
            if (server == null)
            {
                Console.Error.WriteLine("No statistics server named '{0}'.", args[0]);
                return 1;
            }

            using (Start(server))
            {
                Console.WriteLine("Statistics services on '{0}' ({1}); press Enter to stop.", server.Name, server.Host);
                Console.ReadLine();
            }
            Console.WriteLine("Stopped.");
            return 0;
        }

        /// <summary>
        /// Opens the hosts of the application session, profile session and reporting services on
        /// the server, after the factory has brought its database up to date; disposing closes them.
        /// </summary>
        public static IDisposable Start(IStatisticsServer server)
        {
            StatisticsServiceHostFactory factory = new StatisticsServiceHostFactory(server, false);
            Hosts hosts = new Hosts();
            foreach (Type serviceType in new[] { typeof(ApplicationSessionService), typeof(ProfileSessionService), typeof(ReportingService) })
            {
                ServiceHost host = factory.CreateServiceHost(serviceType);
                hosts.Add(host);
                host.Open();
            }
            return hosts;
        }

        /// <summary>
        /// The open hosts, closed together.
        /// </summary>
        private class Hosts : List<ServiceHost>, IDisposable
        {
            public void Dispose()
            {
                foreach (ServiceHost host in this)
                {
                    host.CloseOrAbort();
                }
            }
        }
    }
}
