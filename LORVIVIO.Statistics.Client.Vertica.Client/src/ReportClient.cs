using System.ServiceModel;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Vertica.ServiceContract;

namespace LORVIVIO.Statistics.Client.Vertica.Client
{
    /// <summary>
    /// The service client that connects to the vertica report service. This service is used to run
    /// report to retrieve metrics that can be display on a page of charts.
    /// </summary>
    public class ReportClient : ClientBaseEx<IReportService>, IReportService
    {
        #region Constructor

        /// <summary>
        /// The server settings decide which host, port and service this client talks to.
        /// </summary>
        public ReportClient(IVerticaServer server)
            : base(server)
        {
            // The untyped report parameters and results travel as the report service's known types.
            LORVIVIO.Statistics.Common.Vertica.Report.VerticaKnownTypesBehavior.Apply(this.Endpoint);
        }

        #endregion // Constructor

        #region IReportService Implementation

        /// <summary>
        /// Run a specific report and return the values as an untyped object.
        /// </summary>
        /// <param name="reportIdentifier"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object RunReport(string reportIdentifier, object parameters)
        {
            // The finally block ensures the profile timer is always closed, even when the report
            // call throws.
            try
            {
                // Profiling starts before the call so the logged time includes the full service
                // round trip.
                Log.Log__Profile("Executing {0} vertica report.", reportIdentifier);
                return ExecuteCommand(() =>
                    {
                        // The result is untyped; callers must cast it to the type the named report
                        // produces.
                        return this.Channel.RunReport(reportIdentifier, parameters);
                    });
            }
            finally
            {
                Log.Log__ProfileEnd();
            }
        }

        #endregion // IReportService Implementation
    } // ReportClient
} // LORVIVIO.Statistics.Client.Vertica.Client
