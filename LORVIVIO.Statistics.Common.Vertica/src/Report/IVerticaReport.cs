using System;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Vertica.Report
{
    /// <summary>
    /// A report that the Vertica report service runs by name.
    /// </summary>
    public interface IVerticaReport
    {
        #region Properties
        /// <summary>
        /// Name the report is asked for by (see <see cref="ReportNames"/>).
        /// </summary>
        String Name { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Generates the report from a context holding the session and the parameters.
        /// </summary>
        Object Generate(IReportContext context);
        #endregion // Methods
    } // IVerticaReport
} // LORVIVIO.Statistics.Common.Vertica.Report namespace
