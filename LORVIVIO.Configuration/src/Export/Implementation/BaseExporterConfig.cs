using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Export.Implementation
{
    /// <summary>
    /// Base class; for general exporter configuration.
    /// </summary>
    internal abstract class BaseExporterConfig : IExporterConfig
    {
        #region Properties
        /// <summary>
        /// The dictionary of parameters that were defined in the configuration
        /// file for this exporter.
        /// </summary>
        private readonly IDictionary<string, object> _parameters;

        /// <summary>
        /// Gets the cache directory defined for this exporter in the configuration
        /// data.
        /// </summary>
        public string CacheDirectory
        {
            // Falls back to an empty string when "Cache Directory" isn't defined, and in debug
            // builds the assert fires as well.
            get { return (string)GetParameter("Cache Directory", string.Empty); }
        }
        #endregion // Properties

        /// <summary>
        /// Constructor; protected, setup in the derived config class through its Load
        /// method.
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="xmlParamsElem">XML object.</param>
        protected BaseExporterConfig(ILog log, XElement xmlParamsElem)
        {
            _parameters = new Dictionary<string, object>();
            // A null element is allowed, and the result is a config with no parameters.
            if (null != xmlParamsElem)
                Parameters.Load(xmlParamsElem, ref _parameters);
        }
        #region Parameter Methods

        /// <summary>
        /// Get a parameter value from collection.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="defaultValue">Default value to return if parameter fails (assert).</param>
        public virtual object GetParameter(string name, object defaultValue)
        {
            // In debug builds a missing name asserts; release builds quietly return the default
            // value.
            Debug.Assert(_parameters.ContainsKey(name), String.Format("Parameter '{0}' not found.", name));
            if (!_parameters.ContainsKey(name))
                return (defaultValue);
            return (_parameters[name]);
        }

        /// <summary>
        /// Get a typed parameter value from collection (default of T if not found).
        /// </summary>
        /// <param name="name">Parameter name.</param>
        protected T GetParameter<T>(string name)
        {
            return ((T)GetParameter(name, default(T)));
        }
        #endregion // Parameter  Methods
    }

} // LORVIVIO.Configuration.Export.Implementation namespace
