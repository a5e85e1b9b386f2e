/*
 * Runs the mission attempts query on the Vertica server and resolves the mission of each returned
 * attempt row. Generate fills a TelemetryParams from the inherited defaults and sends it under the
 * mission attempts report name. When rows come back, the mission repository supplies a main and an
 * alternative lookup, both keyed by hash. Each row's MissionName is hashed and tried against the
 * main lookup, then the alternative one. The first match writes the asset's Name and MissionId
 * into the row, and a miss is logged and left alone. A null result is returned untouched.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Report.ReportDto;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry
{
    /// <summary>
    /// Mission attempt report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    class VerticaMissionAttemptReport : VerticaTelemetryReportBase<List<MissionAttemptStat>>
    {
        #region Constants
        /// <summary>
        /// Name supplied to the base constructor. ReportNames.MissionsAttemptsReport is what picks
        /// the query.
        /// </summary>
        private const string c_name = "VerticaMissionAttempts";
        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        public VerticaMissionAttemptReport()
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
        protected override List<MissionAttemptStat> Generate(
            IRepositoryLocator locator, ILog log, IServer server)
        {
            // Setup the parameters for the report
            TelemetryParams parameters = new TelemetryParams();
            SetDefaultParams(locator, parameters);

            // Run the report
            List<MissionAttemptStat> results;
            // The using block closes the client right after the query, ahead of the repository
            // lookups.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                results = client.RunReport<List<MissionAttemptStat>>(
                    ReportNames.MissionsAttemptsReport, parameters);
            }

            // Both mission lookups are built only when there are rows to resolve, and null is
            // passed straight through.
            if (results != null)
            {
                // Get the mission names
                IMissionRepository missionRepo =
                    locator.GetRepository<Mission>() as IMissionRepository;
                IDictionary<uint, Mission> missionLookup = missionRepo.CreateAssetLookup();
                IDictionary<uint, Mission> altMissionLookup = missionRepo.CreateAlternativeAssetLookup();

                // Replace the hashes
                Mission mission;
                foreach (MissionAttemptStat result in results)
                {
                    // The hash of the returned MissionName is the key in both lookups. The
                    // alternative lookup is only tried when this main lookup misses, so a name
                    // known to both always resolves to the main lookup's mission.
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
                        // Unresolved rows keep the returned name as it was, and MissionId is not
                        // assigned for them here.
                        log.Warning("Unknown mission name encountered in data returned from Vertica. Name: {0}",
                            result.MissionName);
                    }
                }
            }

            return results;
        }
        #endregion
    } // VerticaMissionAttemptReport
} // LORVIVIO.Statistics.Server.Report.Telemetry
