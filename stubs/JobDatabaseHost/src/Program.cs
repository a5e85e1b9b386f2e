// Stand-in for the web server (IIS) that hosts the job database service: opens one ServiceHost for
// JobDatabaseService over basic HTTP at http://address:httpPort/JobDatabaseService, on the server that the tools
// configuration's etc/services/JobDatabase.xml names ("local", or the name given), until the process is stopped.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using LORVIVIO.Configuration.Services;
using LORVIVIO.Pipeline.Automation.Database.Common.ServiceContract;
using LORVIVIO.Pipeline.Automation.Database.Server.Services;

namespace JobDatabaseHost
{
    /// <summary>
    /// Starts and stops the job database service host.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            String serverName = args.Length > 0 ? args[0] : "local";
            IJobConfig config = new JobConfig();
            IServer server;
            if (!config.Servers.TryGetValue(serverName, out server))
            {
                Console.Error.WriteLine("JobDatabase.xml has no server named '{0}'.", serverName);
                return 1;
            }

            Uri baseAddress = new UriBuilder(Uri.UriSchemeHttp, server.Address, server.HttpPort).Uri;
            BasicHttpBinding binding = new BasicHttpBinding()
            {
                HostNameComparisonMode = HostNameComparisonMode.Exact,
                MaxReceivedMessageSize = 20 * 1024 * 1024,
            };
            // The endpoint's full address, with no base address: Mono would open a second listener on the same port
            // for the base address's help page.
            ServiceHost host = new ServiceHost(new JobDatabaseService(server));
            host.AddServiceEndpoint(typeof(IJobDatabaseService), binding, new Uri(baseAddress, "JobDatabaseService"));
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            debug.IncludeExceptionDetailInFaults = true;
            debug.HttpHelpPageEnabled = false;
            host.Open();
            try
            {
                using (ManualResetEvent stop = new ManualResetEvent(false))
                {
                    Console.WriteLine("Listening: {0}JobDatabaseService", baseAddress);
                    Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                    stop.WaitOne();
                }
            }
            finally
            {
                if (host.State == CommunicationState.Opened)
                    host.Close();
                else
                    host.Abort();
            }
            return 0;
        }
    }
}
