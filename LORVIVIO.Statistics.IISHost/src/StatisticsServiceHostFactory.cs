using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using LORVIVIO.Base.Configuration.Services;
using LORVIVIO.Services.Common;

namespace LORVIVIO.Statistics.IISHost
{
    /// <summary>
    /// Specializes a ConfigServiceHostFactory to supply the service host config
    /// for the statistics service.
    /// </summary>
    public class StatisticsServiceHostFactory : ConfigServiceHostFactory
    {
        /// <summary>
        /// Config for the service host.
        /// </summary>
        protected override IServiceHostConfig ServiceHostConfig
        {
            // Returns the base factory's own stored configuration as is, since this class declares
            // no config field and adds no statistics-specific settings.
            get { return _serviceHostConfig; }
        }
    }

} // LORVIVIO.Statistics.IISHost namespace
