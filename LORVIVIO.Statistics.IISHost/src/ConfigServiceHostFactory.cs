using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Server.Extensions;
using System.Configuration;

namespace LORVIVIO.Statistics.IISHost
{
    /// <summary>
    /// Service Host Factory implementation used to create IIS service host instances that
    /// are bound to a certain Statistics server.
    /// </summary>
    public class ConfigServiceHostFactory : ServiceHostFactory
    {
        #region Fields
        /// <summary>
        /// The config server instance that was specified as the default for this host.
        /// </summary>
        private static readonly IServer s_server;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Static constructor; to read the assocaited server from config file.
        /// </summary>
        static ConfigServiceHostFactory()
        {
            // Logging is initialized first so that later configuration errors can be logged.
            LogFactory.Initialize(null, true);

            IStatisticsConfig config = new StatisticsConfig();
            // A missing "server" key falls back to the default server; an empty value is still
            // used as a lookup name.
            String serverName = System.Configuration.ConfigurationManager.AppSettings["server"];
            if (serverName != null)
            {
                s_server = config.Servers[serverName];
            }
            else
            {
                s_server = config.DefaultServer;
            }

            // This check runs once per AppDomain; an exception thrown here surfaces as a
            // TypeInitializationException, and every later use of this factory fails the same way
            // until the AppDomain is recycled.
            if (!s_server.UsingIIS)
            {
                throw new ArgumentException("Trying to host a server in IIS that isn't flagged as using IIS.");
            }
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Creates a new service host instance from a specified type and base addresses.
        /// </summary>
        /// <param name="t">Type of the instance that should be created; that type will also dictate the
        /// type of the host.</param>
        /// <param name="baseAddresses">List of addresses that are supported by the base host and
        /// should be bound onto the newly constructed host instance.</param>
        protected override ServiceHost CreateServiceHost(Type t, 
            Uri[] baseAddresses)
        {
            ServiceBehaviorAttribute serviceBehaviourAtt = 
                t.GetCustomAttributes(typeof(ServiceBehaviorAttribute), true).FirstOrDefault() 
                as ServiceBehaviorAttribute;
            // The attribute is required to learn the instancing mode; inherited attributes count.
            if (serviceBehaviourAtt == null)
            {
                throw new ArgumentNullException("Trying to instantiate a service instance that doesn't have a ServiceBehaviorAttribute associated with it.");
            }

            // Singleton services get one pre-built instance, so the server is passed to its
            // constructor; the service type needs a public constructor taking the server, or
            // Activator.CreateInstance throws.
            if (serviceBehaviourAtt.InstanceContextMode == InstanceContextMode.Single)
            {
                Object instance = Activator.CreateInstance(t, s_server);
                return new ConfigServiceHost(instance, baseAddresses);
            }
            else
            {
                // Other instancing modes let WCF construct service instances, so only the server
                // and type are handed to the host.
                return new ConfigServiceHost(s_server, t, baseAddresses);
            }
        }
        #endregion // Overridden Methods
    } // ConfigServiceHostFactory
} // LORVIVIO.Statistics.IISHost
