/*
 * Fetches MP weather statistics from Vertica as a list of WeatherStat. A plain TelemetryParams
 * object, filled only by the base class's SetDefaultParams, is passed to
 * ReportNames.WeatherReport, and the result is cast to the list type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry.Online;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    /// <summary>
    /// Report that generates Weather Stats for the SPO Data
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class WeatherReport : VerticaTelemetryReportBase<List<WeatherStat>>
    {
        #region Constants
        /// <summary>
        /// The name of this report.
        /// </summary>
        private const String c_name = "MPWeather";
        #endregion // Constants
        
        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public WeatherReport() : base(c_name){}
        #endregion // Constructor(s)

        #region IStatsReport Interface
        protected override List<WeatherStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // No report-specific fields are set, so the request carries only what SetDefaultParams
            // adds using the locator.
            TelemetryParams reportParams = new TelemetryParams();
            SetDefaultParams(locator, reportParams);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // A null result is returned as null; a result of any other type throws
                // InvalidCastException.
                return ((List<WeatherStat>)client.RunReport(ReportNames.WeatherReport, reportParams));
            }
        }
        #endregion // IStatsReport Interface
    }

} // LORVIVIO.Statistics.Server.Report.Telemetry.Online namespace
