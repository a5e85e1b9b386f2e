using System;
using LORVIVIO.Model.Common.Report;

namespace LORVIVIO.Statistics.Common.Report
{
    /// <summary>
    /// A report of the statistics server, exported through MEF and run by name by the report
    /// service.
    /// </summary>
    public interface IStatsReport : IReport
    {
        #region Methods
        /// <summary>
        /// Generates the report from a context holding what it runs against (the database, the
        /// log and the server), with its parameter properties already set.
        /// </summary>
        Object Generate(IReportContext context);
        #endregion // Methods
    } // IStatsReport
} // LORVIVIO.Statistics.Common.Report namespace
