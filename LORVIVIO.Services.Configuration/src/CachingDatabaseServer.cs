/*
 * Reads three caching settings (level two cache, query cache and cache provider) from the same
 * server XML element that the base DatabaseServer constructor parses, and exposes them read-only
 * through ICachingDatabaseServer. The base constructor runs first, so the connection string,
 * timeout and flags are already set when these are read.
 */
using System.Xml.Linq;
using LORVIVIO.Base;

namespace LORVIVIO.Services.Configuration
{
    public class CachingDatabaseServer : 
        DatabaseServer, 
        ICachingDatabaseServer
    {
        #region Member Data

        private bool _useL2Cache;
        private bool _useQueryCache;
        private string _cacheProvider;

        #endregion // Member Data

        #region Constructor(s)
        
        /// <summary>
        /// No environment is passed on, so the base constructor gets null and keeps the connection
        /// string exactly as written in the XML, with no substitution.
        /// </summary>
        public CachingDatabaseServer(XElement serverElement, XElement servicesElement, IWcfConfigProvider wcfConfigProvider)
            : base(serverElement, servicesElement, wcfConfigProvider)
        {
            this._useL2Cache = GetSubElementValue<bool>(serverElement, "UseL2Cache");
            this._useQueryCache = GetSubElementValue<bool>(serverElement, "UseQueryCache");
            this._cacheProvider = GetSubElementValue<string>(serverElement, "CacheProvider");
        }

        #endregion // Constructor(s)

        #region ICachingDatabaseServer methods

        /// <summary>
        /// Flag indicating whether to use level two cache.
        /// </summary>
        public bool UseL2Cache
        {
            get { return (this._useL2Cache); }
        }

        /// <summary>
        /// Flag indicating whether to use database server's query cache.
        /// </summary>
        public bool UseQueryCache
        {
            get { return (this._useQueryCache); }
        }

        /// <summary>
        /// Cache provider class name (optional).
        /// </summary>
        public string CacheProvider
        {
            get { return (this._cacheProvider); }
        }

        #endregion // ICachingDatabaseServer methods
    } // CachingDatabaseServer
}
