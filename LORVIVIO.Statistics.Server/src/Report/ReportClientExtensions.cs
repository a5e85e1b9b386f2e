using System;
using LORVIVIO.Statistics.Client.Vertica.Client;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// Typed form of <see cref="ReportClient.RunReport(String, Object)"/> that the reports call.
    /// </summary>
    internal static class ReportClientExtensions
    {
        #region Static Methods
        /// <summary>
        /// Runs the named Vertica report and casts its result to the type the report produces.
        /// </summary>
        public static TResult RunReport<TResult>(this ReportClient client, String reportIdentifier, Object parameters)
        {
            return (TResult)client.RunReport(reportIdentifier, parameters);
        }
        #endregion // Static Methods
    } // ReportClientExtensions
} // LORVIVIO.Statistics.Server.Report
