/*
 * Runs the mission deaths query on the Vertica server and replaces each row's mission name with
 * the matching mission asset's name and id. Generate builds a TelemetryParams, fills it through
 * the inherited SetDefaultParams, and sends it under the mission deaths report name. For a
 * non-null result, the mission repository provides a main and an alternative lookup keyed by hash.
 * Each row's MissionName is hashed and matched first in the main lookup, then in the alternative
 * one. A miss is only logged. Rows are updated in place, and null is returned as null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Report.ReportDto;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Client.Vertica.Client;

namespace LORVIVIO.Statistics.Server.Report.Telemetry
{
    /// <summary>
    /// Mission deaths report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    class VerticaMissionDeathsReport : VerticaTelemetryReportBase<List<PerMissionDeathStat>>
    {
        #region Constants
        /// <summary>
        /// Report name for the base constructor. The Vertica query is selected separately by
        /// ReportNames.MissionDeathsReport.
        /// </summary>
        private const string c_name = "VerticaMissionDeaths";
        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        public VerticaMissionDeathsReport()
            : base(c_name)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="locator"></param>
        /// <returns></returns>
        protected override List<PerMissionDeathStat> Generate(IRepositoryLocator locator, ILog log,
            IServer server)
        {
            // Setup the parameters for the report
            TelemetryParams parameters = new TelemetryParams();
            SetDefaultParams(locator, parameters);

            // Run the report
            List<PerMissionDeathStat> results;
            // The client lives only for the query call and is disposed before any repository
            // access.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                results = client.RunReport<List<PerMissionDeathStat>>(
                    ReportNames.MissionDeathsReport, parameters);
            }

            // A null result bypasses the lookups and is returned as it is.
            if (results != null)
            {
                // Get the mission names
                IMissionRepository missionRepo =
                    locator.GetRepository<Mission>() as IMissionRepository;
                IDictionary<uint, Mission> missionLookup = missionRepo.CreateAssetLookup();
                IDictionary<uint, Mission> altMissionLookup = missionRepo.CreateAlternativeAssetLookup();

                // Replace the hashes
                Mission mission;
                foreach (PerMissionDeathStat result in results)
                {
                    // MissionName holds text that is hashed to form the lookup key. The
                    // alternative lookup below is reached only when this main lookup has no entry
                    // for the hash.
                    if (missionLookup.TryGetValue(OneAtATime.ComputeHash(result.MissionName), out mission))
                    {
                        result.MissionName = mission.Name;
                        result.MissionId = mission.MissionId;
                    }
                    else if (altMissionLookup.TryGetValue(OneAtATime.ComputeHash(result.MissionName), out mission))
                    {
                        result.MissionName = mission.Name;
                        result.MissionId = mission.MissionId;
                    }
                    else
                    {
                        // A row found in neither lookup keeps its returned name, and MissionId
                        // stays unset by this method.
                        log.Warning("Unknown mission name encountered in data returned from Vertica. Name: {0}",
                            result.MissionName);
                    }
                }
            }

            return results;
        }
        #endregion
    } // VerticaMissionDeathsReport
} // LORVIVIO.Statistics.Server.Report.Telemetry
