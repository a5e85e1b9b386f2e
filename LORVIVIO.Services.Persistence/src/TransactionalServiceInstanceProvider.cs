using System;
using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.ServiceModel;

namespace LORVIVIO.Services.Persistence
{
    /// <summary>
    /// Instance provider for transactional services, which are built from their server
    /// configuration alone (see <see cref="TransactionalService"/>).
    /// </summary>
    public class TransactionalServiceInstanceProvider : ConfigInstanceProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionalServiceInstanceProvider"/> class.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <param name="server">The server configuration.</param>
        /// <param name="log">The host's log.</param>
        public TransactionalServiceInstanceProvider(Type serviceType, IServer server, ILog log)
            : base(serviceType, server, log)
        {
        }

        /// <summary>
        /// Creates the service object through its constructor that takes the server.
        /// </summary>
        /// <param name="instanceContext">The current InstanceContext object.</param>
        /// <returns>The service object.</returns>
        public override object GetInstance(InstanceContext instanceContext)
        {
            return Activator.CreateInstance(this.ServiceType, this.ServerConfig);
        }
    }
}
