/*
 * Carries the Vertica session and the report-specific parameters object that a report run needs,
 * exposing both as internal settable properties behind IReportContext.
 */
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report
{
    internal class VerticaReportContext : IReportContext
    {

        /// <summary>
        /// Associated <see cref="ISession"/> object.
        /// </summary>
        internal ISession Session { get; set; }

        /// <summary>
        /// Specific report parameters object.
        /// </summary>
        internal object Parameters { get; set; }
    }

} // LORVIVIO.Statistics.VerticaServices.Report
