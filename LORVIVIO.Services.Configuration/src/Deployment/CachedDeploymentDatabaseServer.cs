namespace LORVIVIO.Services.Configuration.Deployment
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Deployment database service configuration object; that includes a
    /// refresh rate for the service to access the database.
    /// </summary>
    public class CachedDeploymentDatabaseServer : 
        DatabaseServer, ICachedDeploymentDatabaseServer
    {
        #region Constants
        /// <summary>
        /// Optional child of the server element. When it is absent, the default refresh rate of two
        /// minutes is used.
        /// </summary>
        private const String CacheRefreshRateXmlElementName = "CacheRefreshRateMins";
        #endregion // Constants

        /// <summary>
        /// With no element present, refresh uses this value: TimeSpan.FromMinutes(2) gives
        /// 00:02:00.
        /// </summary>
        private readonly Double _defaultCacheRefreshRateInMins = 2;

        #region Constructor(s)
        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="serverElement"></param>
        /// <param name="servicesElement"></param>
        /// <param name="servicesConfig"></param>
        public CachedDeploymentDatabaseServer(XElement serverElement, XElement servicesElement, IServicesConfig<IDatabaseServer> servicesConfig) :
            base(serverElement, servicesElement, servicesConfig)
        {
            // Starts from the default so that a missing element still yields a valid refresh time.
            Double cacheRefreshInMins = this._defaultCacheRefreshRateInMins;
            // The element is only read when it is present, so a file without it does not fail in
            // GetSubElementValue. A value of 0.5 gives a refresh time of 30 seconds.
            if (serverElement.Element(CacheRefreshRateXmlElementName) != null)
            {
                // Extract from configuration file as Double.
                cacheRefreshInMins = this.GetSubElementValue<Double>(
                    serverElement, CacheRefreshRateXmlElementName);
            }

            // Convert the minutes in a TimeSpan.
            this.CacheRefreshTime = TimeSpan.FromMinutes(cacheRefreshInMins);
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Database cache refresh rate, stored as a TimeSpan.
        /// </summary>
        public TimeSpan CacheRefreshTime { get; set; }
        #endregion // Properties
    }
}
