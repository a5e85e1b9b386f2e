/*
 * Runs named reports for the report service. The constructor uses MEF to collect every
 * IVerticaReport export in this assembly and indexes them by Name. RunReport looks a report up and
 * runs its Generate inside a read-only command from ServiceBase. The index is built once and only
 * read afterwards, which the single shared service instance relies on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;
using LORVIVIO.Statistics.VerticaServices.Report;

namespace LORVIVIO.Statistics.VerticaServices.Service
{
    /// <summary>
    /// Runs the Vertica reports (the IVerticaReport exports of this assembly) by name.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ReportService : ServiceBase, IReportService
    {
        #region Fields
        /// <summary>
        /// The reports, by name.
        /// </summary>
        private readonly IDictionary<String, IVerticaReport> m_reports;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Reports that MEF found in this assembly.
        /// </summary>
        [ImportMany(typeof(IVerticaReport))]
        private IEnumerable<IVerticaReport> Reports { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public ReportService(IVerticaServer server)
            : base(server)
        {
            using (AssemblyCatalog catalog = new AssemblyCatalog(typeof(ReportService).Assembly))
            using (CompositionContainer container = new CompositionContainer(catalog))
            {
                // Fills Reports from the catalog; the container is disposed right after, so
                // exports are composed once per service instance.
                container.ComposeParts(this);
            }
            // ToDictionary throws if two reports share a Name, so a duplicate stops the service
            // from being built; lookups are case-sensitive because no comparer is given.
            m_reports = this.Reports.ToDictionary(item => item.Name);
        }
        #endregion // Constructor(s)

        #region IReportService Methods
        /// <summary>
        /// Runs a report with a specified id and params.
        /// </summary>
        public object RunReport(String reportIdentifier, Object parameters)
        {
            IVerticaReport report;
            if (!m_reports.TryGetValue(reportIdentifier, out report))
            {
                // An unknown name is reported to the client as HTTP 400 before any database
                // connection is opened.
                throw (new WebFaultException<string>(
                    String.Format("Report '{0}' doesn't exist.", reportIdentifier),
                    HttpStatusCode.BadRequest));
            }

            // Each run gets its own transaction manager and connection, released when Generate
            // returns or throws.
            return this.ExecuteReadOnlyCommand<Object>(session =>
                report.Generate(new VerticaReportContext { Session = session, Parameters = parameters }));
        }
        #endregion // IReportService Methods
    } // ReportService
} // LORVIVIO.Statistics.VerticaServices.Service
