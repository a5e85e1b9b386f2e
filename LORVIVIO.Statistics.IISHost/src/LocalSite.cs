using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace LORVIVIO.Statistics.IISHost
{
    /// <summary>
    /// Does the web server's part for one service: has the host factory create its host at the
    /// service's address, gives it a basic HTTP endpoint per contract and opens it. The
    /// "server" app setting names the statistics server, as in the web site's configuration.
    /// </summary>
    public static class LocalSite
    {
        #region Static Methods
        /// <summary>
        /// Hosts the service at the given address (http://127.0.0.1:port/Name.svc).
        /// </summary>
        public static ServiceHost Open(Type serviceType, Uri address)
        {
            ServiceHost host = new LocalServiceHostFactory().Create(serviceType, address);
            Type[] contracts = serviceType.GetInterfaces()
                .Where(type => type.IsDefined(typeof(ServiceContractAttribute), false)).ToArray();
            // One endpoint per most derived contract; the contracts it extends come with it.
            BasicHttpBinding binding = new BasicHttpBinding() { HostNameComparisonMode = HostNameComparisonMode.Exact };
            foreach (Type contract in contracts.Where(type => !contracts.Any(other => other != type && type.IsAssignableFrom(other))))
            {
                // The contract's known types (the reports' results) travel with every operation; not where the
                // configuration serves the contract over REST too (a SOAP-less endpoint), whose formatters the
                // serializer behaviour would replace under Mono.
                ServiceEndpoint endpoint = host.AddServiceEndpoint(contract, binding, address);
                if (!host.Description.Endpoints.Any(other => other.Contract == endpoint.Contract && other.Binding.MessageVersion == MessageVersion.None))
                    LORVIVIO.Statistics.Common.Report.ReportKnownTypesBehavior.Apply(endpoint);
            }

            host.Open();
            return host;
        }
        #endregion // Static Methods
    } // LocalSite

    /// <summary>
    /// The configured host factory, called as the web server calls it for a .svc file.
    /// </summary>
    internal class LocalServiceHostFactory : ConfigServiceHostFactory
    {
        internal ServiceHost Create(Type serviceType, Uri address)
        {
            return this.CreateServiceHost(serviceType, new Uri[] { address });
        }
    } // LocalServiceHostFactory
} // LORVIVIO.Statistics.IISHost namespace
