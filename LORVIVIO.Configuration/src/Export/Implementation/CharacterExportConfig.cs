using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Export.Implementation
{
    /// <summary>
    /// Character export configuration data.
    /// </summary>
    /// <seealso cref="LORVIVIO.Configuration.Export.Implementation.CharacterExportConfig" />
    internal class CharacterExportConfig :
        BaseExporterConfig,
        ICharacterExportConfig
    {
        /// <summary>
        /// Constructor; private, set through <see cref="Load" /> method.
        /// </summary>
        /// <precondition>xmlParamsElem != null</precondition>
        /// <param name="log">Log object.</param>
        /// <param name="xmlParamsElem">Xml parameters element.</param>
        private CharacterExportConfig(ILog log, XElement xmlParamsElem)
            : base(log, xmlParamsElem)
        {
        }
        #region Static Controller Methods

        /// <summary>
        /// Load from data stream (typically XML).
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="xmlDoc">Xml document.</param>
        /// <returns>Character Export Configuration data object.</returns>
        public static ICharacterExportConfig Load(ILog log, XDocument xmlDoc)
        {
            // Only the first /export/Character/Parameters element is used; if there is none, the
            // config has no parameters.
            XElement xmlParamElem = xmlDoc.XPathSelectElement("/export/Character/Parameters");
            return (new CharacterExportConfig(log, xmlParamElem));
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.Configuration.Export.Implementation namespace
