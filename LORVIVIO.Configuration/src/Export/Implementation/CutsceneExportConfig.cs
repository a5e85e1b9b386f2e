using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Export.Implementation
{
    /// <summary>
    /// Cutscene export configuration data.
    /// </summary>
    /// <seealso cref="LORVIVIO.Configuration.Export.Implementation.CutsceneExportConfig" />
    internal class CutsceneExportConfig :
        BaseExporterConfig,
        ICutsceneExportConfig
    {
        /// <summary>
        /// Constructor; private, set through <see cref="Load" /> method.
        /// </summary>
        /// <precondition>xmlParamsElem != null</precondition>
        /// <param name="log">Log object.</param>
        /// <param name="xmlParamsElem">Xml parameters element.</param>
        private CutsceneExportConfig(ILog log, XElement xmlParamsElem)
            : base(log, xmlParamsElem)
        {
        }
        #region Static Controller Methods

        /// <summary>
        /// Load from data stream (typically XML).
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="xmlDoc">Xml document.</param>
        /// <returns>Cutscene Export Configuration data object.</returns>
        public static ICutsceneExportConfig Load(ILog log, XDocument xmlDoc)
        {
            // Only the first /export/Cutscene/Parameters element is used; if it is missing, the
            // config has no parameters.
            XElement xmlParamElem = xmlDoc.XPathSelectElement("/export/Cutscene/Parameters");
            return (new CutsceneExportConfig(log, xmlParamElem));
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Configuration.Export.Implementation namespace
