using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Export.Implementation
{
    /// <summary>
    /// Vehicle export configuration data.
    /// </summary>
    /// <seealso cref="LORVIVIO.Configuration.Export.Implementation.VehicleExportConfig" />
    internal class VehicleExportConfig :
        BaseExporterConfig,
        IVehicleExportConfig
    {
        /// <summary>
        /// Constructor; private, set through <see cref="Load" /> method.
        /// </summary>
        /// <precondition>xmlParamsElem != null</precondition>
        /// <param name="log">Log object.</param>
        /// <param name="xmlParamsElem">Xml parameters element.</param>
        private VehicleExportConfig(ILog log, XElement xmlParamsElem)
            : base(log, xmlParamsElem)
        {
        }
        #region Static Controller Methods

        /// <summary>
        /// Load from data stream (typically XML).
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="xmlDoc">Xml document.</param>
        /// <returns>Vehicle Export Configuration data object.</returns>
        public static IVehicleExportConfig Load(ILog log, XDocument xmlDoc)
        {
            // Only the first /export/Vehicle/Parameters element is used; if it is missing, the
            // config has no parameters.
            XElement xmlParamElem = xmlDoc.XPathSelectElement("/export/Vehicle/Parameters");
            return (new VehicleExportConfig(log, xmlParamElem));
        }
        #endregion // Static Controller Methods
    }

} // LORVIVIO.Configuration.Export.Implementation namespace
