using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Xml;
using LORVIVIO.Platform;

namespace LORVIVIO.Configuration.Export.Implementation
{
    /// <summary>
    /// General animation export configuration data.
    /// </summary>
    /// <seealso cref="LORVIVIO.Configuration.Export.Implementation.AnimationExportConfig" />
    internal class AnimationExportConfig :
        BaseExporterConfig,
        IAnimationExportConfig
    {
        /// <summary>
        /// Constructor; private, set through <see cref="Load" /> method.
        /// </summary>
        /// <precondition>xmlParamsElem != null</precondition>
        /// <param name="log">Log object.</param>
        /// <param name="xmlParamsElem">Xml parameters element.</param>
        private AnimationExportConfig(ILog log, XElement xmlParamsElem)
            : base(log, xmlParamsElem)
        {
        }
        #region Static Controller Methods

        /// <summary>
        /// Load from data stream (typically XML).
        /// </summary>
        /// <param name="log">Log object.</param>
        /// <param name="xmlDoc">Xml document.</param>
        /// <returns>Animation Export Configuration data object.</returns>
        public static IAnimationExportConfig Load(ILog log, XDocument xmlDoc)
        {
            // A missing Parameters element gives null, and the base class then leaves the
            // parameter set empty.
            XElement xmlParamElem = xmlDoc.XPathSelectElement("/export/Animation/Parameters");
            return (new AnimationExportConfig(log, xmlParamElem));
        }
        #endregion // Static Controller Methods
    }

} // LORVIVIO.Configuration.Export.Implementation namespace
