using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Export.Implementation
{
    /// <summary>
    /// Weapon export configuration data.
    /// </summary>
    /// <seealso cref="LORVIVIO.Configuration.Export.Implementation.WeaponExportConfig" />
    internal class WeaponExportConfig :
        BaseExporterConfig,
        IWeaponExportConfig
    {
        /// <summary>
        /// Constructor; private, set through <see cref="Load" /> method.
        /// </summary>
        /// <precondition>xmlParamsElem != null</precondition>
        /// <param name="log">Log object.</param>
        /// <param name="xmlParamsElem">Xml parameters element.</param>
        private WeaponExportConfig(ILog log, XElement xmlParamsElem)
            : base(log, xmlParamsElem)
        {
        }
        #region Static Controller Methods

        /// <summary>
        /// Load from data stream (typically XML).
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="xmlDoc">Xml document.</param>
        /// <returns>Weapon Export Configuration data object.</returns>
        public static IWeaponExportConfig Load(ILog log, XDocument xmlDoc)
        {
            // Only the first /export/Weapon/Parameters element is used; if it is missing, the
            // config has no parameters.
            XElement xmlParamElem = xmlDoc.XPathSelectElement("/export/Weapon/Parameters");
            return (new WeaponExportConfig(log, xmlParamElem));
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Configuration.Export.Implementation namespace
