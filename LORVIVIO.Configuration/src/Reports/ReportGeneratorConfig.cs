using System;
using LORVIVIO.Configuration.Implementation;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Configuration.Reports
{
    /// <summary>
    /// A collection of configuration reports, that are rendered by the report
    /// generator into discreet xml and html reports from the stats and modifications logs.
    /// </summary>
    internal class ReportGeneratorConfig : IReportGeneratorConfig
    {
        #region Constants

        internal const string ELEM_REPORT = "report";

        #endregion Constants

        #region Properties

        /// <summary>
        /// The source xml filename this config was loaded from.
        /// </summary>
        public String Filename
        {
            get { return (this.ReportsConfig.Filename); }
        }

        /// <summary>
        /// Reference to the main reports config that owns this generator config.
        /// </summary>
        public IReportsConfig ReportsConfig { get; private set; }

        /// <summary>
        /// Keyed by report name; empty when the element has no report children.
        /// </summary>
        public IDictionary<String, IReportConfig> Reports { get; private set; }

        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// Builds one ReportConfig per direct report child element and keys it by the report's
        /// name.
        /// </summary>
        public ReportGeneratorConfig(IReportsConfig reportsConfig, XElement xmlElem, IEnvironment environment)
        {
            this.ReportsConfig = reportsConfig;
            this.Reports = new Dictionary<String, IReportConfig>();

            foreach (XElement elem in xmlElem.Elements(ELEM_REPORT))
            {
                IReportConfig config = new ReportConfig(this, elem, environment);
                // Dictionary.Add throws on a repeated name, so two report elements with the same
                // name stop the whole config from loading.
                this.Reports.Add(config.Name, config);
            }
        }

        #endregion Constructor(s)
    } // ReportGeneratorConfig
} // LORVIVIO.Configuration.Reports namespace
