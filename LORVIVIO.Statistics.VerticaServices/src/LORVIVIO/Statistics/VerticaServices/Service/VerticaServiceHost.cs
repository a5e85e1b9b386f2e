extern alias ServiceModelWeb;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;

namespace LORVIVIO.Statistics.VerticaServices.Service
{
    /// <summary>
    /// Does the web server's part for the Vertica services: hosts the data service at
    /// http://address:port/service/Data (REST) and the report service at .../Reports (SOAP).
    /// </summary>
    public static class VerticaServiceHost
    {
        #region Methods
        /// <summary>
        /// Opens hosts for both services at the server's address, port and service name; the
        /// caller closes them.
        /// </summary>
        public static IList<ServiceHost> Start(IVerticaServer server)
        {
            String baseAddress = String.Format("http://{0}:{1}/{2}/", server.Address, server.Port, server.Service);
            List<ServiceHost> hosts = new List<ServiceHost>();
            hosts.Add(Open(new DataService(server), typeof(IDataService), baseAddress + "Data", true));
            hosts.Add(Open(new ReportService(server), typeof(IReportService), baseAddress + "Reports", false));
            return hosts;
        }

        /// <summary>
        /// Hosts one service instance at an address.
        /// </summary>
        private static ServiceHost Open(Object service, Type contract, String address, bool rest)
        {
            ServiceHost host = new ServiceHost(service, new Uri(address));
            ServiceEndpoint endpoint;
            if (rest)
            {
                endpoint = host.AddServiceEndpoint(contract, new ServiceModelWeb::System.ServiceModel.WebHttpBinding { MaxReceivedMessageSize = Int32.MaxValue }, String.Empty);
                endpoint.Behaviors.Add(new ServiceModelWeb::System.ServiceModel.Description.WebHttpBehavior());
            }
            else
            {
                // The report service's untyped parameters and results need their known types,
                // which the REST message formatter does not apply; it is a SOAP endpoint.
                endpoint = host.AddServiceEndpoint(contract, new BasicHttpBinding { MaxReceivedMessageSize = Int32.MaxValue }, String.Empty);
                // The untyped report parameters and results travel as the report service's known types.
                VerticaKnownTypesBehavior.Apply(endpoint);
            }
            host.Open();
            return host;
        }
        #endregion // Methods
    } // VerticaServiceHost
} // LORVIVIO.Statistics.VerticaServices.Service
