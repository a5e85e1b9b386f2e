/*
 * Reads the map exporter's settings from the Parameters element under /export/Map of the export
 * document and exposes four of them as typed properties. Load selects that element and hands it to
 * the base constructor. Each property fetches its parameter by name through GetParameter on every
 * read, passing false or 0 as the default, then converts the result.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Configuration.Export.Implementation
{

    /// <summary>
    /// Map export configuration data (the /export/Map/Parameters of the export file).
    /// </summary>
    internal class MapExportConfig : BaseExporterConfig, IMapExportConfig
    {
        #region Constants
        private static readonly String AutoSubmitParam = "Auto Submit";
        private static readonly String ReportDrawableLimitParam = "Report Drawable Limit";
        private static readonly String ReportTXDLimitParam = "Report TXD Limit";
        private static readonly String ReportBoundDrawableDistanceRatioParam = "Report Bound Drawable Distance Ratio";
        #endregion // Constants

        #region Constructor(s)
        private MapExportConfig(ILog log, XElement xmlParamsElem)
            : base(log, xmlParamsElem)
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public bool AutoSubmit
        {
            // Convert.ToBoolean accepts a bool or the text "True" or "False" in any case; other
            // text throws FormatException.
            get { return (Convert.ToBoolean(GetParameter(AutoSubmitParam, false))); }
        }

        public int ReportDrawableLimit
        {
            // A string value such as "12" parses to 12, while "12.5" throws FormatException.
            get { return (Convert.ToInt32(GetParameter(ReportDrawableLimitParam, 0))); }
        }

        public int ReportTXDLimit
        {
            get { return (Convert.ToInt32(GetParameter(ReportTXDLimitParam, 0))); }
        }

        public int ReportBoundDrawableDistanceRatio
        {
            get { return (Convert.ToInt32(GetParameter(ReportBoundDrawableDistanceRatioParam, 0))); }
        }
        #endregion // Properties

        #region Static Controller Methods
        /// <summary>
        /// Load from the export XML document.
        /// </summary>
        public static IMapExportConfig Load(ILog log, XDocument xmlDoc)
        {
            // XPathSelectElement returns null when the document has no /export/Map/Parameters
            // element, and that null goes to the base constructor as it is.
            XElement xmlParamElem = xmlDoc.XPathSelectElement("/export/Map/Parameters");
            return (new MapExportConfig(log, xmlParamElem));
        }
        #endregion // Static Controller Methods
    }

} // LORVIVIO.Configuration.Export.Implementation namespace
