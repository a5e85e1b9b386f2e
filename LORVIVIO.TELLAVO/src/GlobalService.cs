using System;
using LORVIVIO.Configuration.TELLAVO;

namespace LORVIVIO.TELLAVO
{
    /// <summary>
    /// Base of the clients of the global (title-independent) online services, whose URLs the
    /// configuration gives relative to <see cref="BaseUri"/>.
    /// </summary>
    public abstract class GlobalService : TELLAVOService
    {
        #region Properties
        /// <summary>
        /// Address the global service URLs are relative to.
        /// </summary>
        protected Uri BaseUri { get; private set; }
        #endregion // Properties

        #region Constructors
        /// <summary>
        /// Constructor; using a configuration interface object.
        /// </summary>
        protected GlobalService(IROSConfig config)
        {
            if (null == config)
            {
                throw new ArgumentNullException("config");
            }

            this.BaseUri = config.GlobalServiceBaseUri;
        }
        #endregion // Constructors

        #region Protected Methods
        /// <summary>
        /// Resolves a named global service's URL from the configuration.
        /// </summary>
        /// <exception cref="ArgumentException">The configuration has no URL for the service.</exception>
        protected Uri GetServiceUri(IROSConfig config, String name)
        {
            if (!config.GlobalServiceUrls.ContainsKey(name))
            {
                throw new ArgumentException(String.Format("No '{0}' entry for the TELLAVO service exists in the config xml.", name));
            }

            return new Uri(this.BaseUri, config.GlobalServiceUrls[name]);
        }
        #endregion // Protected Methods
    } // GlobalService
} // LORVIVIO.TELLAVO
