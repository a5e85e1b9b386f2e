/*
 * Builds the freemode race summary report by sending the tutorial race content ids, together with
 * the base defaults, to the Vertica freemode races query. It then rewrites the vehicle names in
 * each returned summary. Every Vehicle entity is loaded through an NHibernate criteria query and
 * indexed by Identifier. Both the selection entries and the winner entries of each summary have
 * their VehicleName swapped for that vehicle's FriendlyName. Names with no matching vehicle stay
 * as returned and are logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate.Criterion;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    using Telemetry = LORVIVIO.Statistics.Common.Model.Telemetry;

    [Export(typeof(Common.Report.IStatsReport))]
    internal class VerticaFreemodeRaceReport : VerticaTelemetryReportBase<List<Telemetry.FreemodeRaceSummary>>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "VerticaFreemodeRaces";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Gets or sets the list of race content id's that is used for tutorials.
        /// </summary>
        [ReportParameter(Required = true)]
        public List<String> TutorialRaceRootContentIds { get; set; }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public VerticaFreemodeRaceReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Base Method Overrides

        /// <summary>
        /// Runs the report and returns a result object containing the data.
        /// </summary>
        /// <returns>The results of this telemetry stats report.</returns>
        protected override List<Telemetry.FreemodeRaceSummary> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            FreemodeTelemetryParams param = new FreemodeTelemetryParams();
            // TutorialRaceRootContentIds is a required report parameter, and it is copied onto the
            // parameters before the base defaults are applied.
            param.TutorialRaceRootContentIds = TutorialRaceRootContentIds;
            SetDefaultParams(locator, param);

            List<Telemetry.FreemodeRaceSummary> stats;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast throws InvalidCastException if the freemode races query returns
                // anything other than a list of FreemodeRaceSummary.
                stats = (List<Telemetry.FreemodeRaceSummary>)client.RunReport(ReportNames.FreemodeRacesReport, param);
            }

            // Name resolution runs after the client has been disposed, so no database connection
            // to Vertica is held during the vehicle lookup; the summaries are edited in place.
            ResolveVehicleNames(locator, log, stats);

            return stats;
        }
        #endregion // Base Method Overrides

        #region Private Methods

        private void ResolveVehicleNames(IRepositoryLocator locator, ILog log, List<Telemetry.FreemodeRaceSummary> stats)
        {
            // The criteria carries no restrictions, so FindAll loads every Vehicle entity.
            DetachedCriteria crit = DetachedCriteria.For<Vehicle>();
            IList<Vehicle> vehicles = locator.FindAll<Vehicle>(crit);

            // ToDictionary throws ArgumentException if two vehicles share an Identifier, so
            // vehicle identifiers must be unique for the report to run.
            IDictionary<String, Vehicle> vehicleLookup = vehicles.ToDictionary(item => item.Identifier);
            foreach (Telemetry.FreemodeRaceSummary stat in stats)
            {
                foreach (Telemetry.VehicleSelectionInfo selectionInfo in stat.SelectionInfo)
                {
                    // VehicleName holds the identifier from the query on entry and the friendly
                    // name on exit. Running this method twice over the same stats would therefore
                    // look up friendly names and log them as unknown.
                    if (vehicleLookup.ContainsKey(selectionInfo.VehicleName))
                    {
                        Vehicle vehicle = vehicleLookup[selectionInfo.VehicleName];
                        selectionInfo.VehicleName = vehicle.FriendlyName;
                    }
                    else
                    {
                        log.Warning("Unknown vehicle hash encountered in data returned from Vertica. Hash: {0}", selectionInfo.VehicleName);
                    }
                }

                // Winner entries are resolved exactly like selection entries, with the same lookup
                // and the same warning when no vehicle matches.
                foreach (Telemetry.WinningVehicleInfo selectionInfo in stat.WinnerInfo)
                {
                    if (vehicleLookup.ContainsKey(selectionInfo.VehicleName))
                    {
                        Vehicle vehicle = vehicleLookup[selectionInfo.VehicleName];
                        selectionInfo.VehicleName = vehicle.FriendlyName;
                    }
                    else
                    {
                        log.Warning("Unknown vehicle hash encountered in data returned from Vertica. Hash: {0}", selectionInfo.VehicleName);
                    }
                }
            }
        }
        #endregion // Private Methods
    } // VerticaFreemodeRaceReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
