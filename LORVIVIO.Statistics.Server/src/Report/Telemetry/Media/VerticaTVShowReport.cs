/*
 * Builds the TV show viewer report by running the video viewer query on the Vertica server and
 * then naming each returned media stat from the TV show assets. Rows whose hash belongs to a movie
 * are dropped from the output. Rows that match neither a TV show nor a movie are kept without a
 * name and logged as a warning. Both asset lookups are built after the query returns, so the TV
 * show and movie repositories must be reachable through the locator.
 */
using System;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Server.Repository;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Media
{
    using Telemetry = LORVIVIO.Statistics.Common.Model.Telemetry;

    [Export(typeof(Common.Report.IStatsReport))]
    internal class VerticaTVShowReport : VerticaTelemetryReportBase<List<Telemetry.MediaStat>>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "VerticaTVShowViewers";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public VerticaTVShowReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Private Methods

        protected override List<Telemetry.MediaStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            TelemetryParams param = new TelemetryParams();
            SetDefaultParams(locator, param);

            List<Telemetry.MediaStat> results;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast throws InvalidCastException if the video viewer query returns anything
                // other than a list of MediaStat.
                results = (List<Telemetry.MediaStat>)client.RunReport(ReportNames.VideoViewerReport, param);
            }

            IGameAssetRepository<TVShow> tvShowRepo = (IGameAssetRepository<TVShow>)locator.GetRepository<TVShow>();
            IGameAssetRepository<Movie> movieRepo = (IGameAssetRepository<Movie>)locator.GetRepository<Movie>();

            // Both lookups are keyed by the same uint hash that each stat carries, so a stat is
            // matched by a single dictionary probe.
            IDictionary<uint, TVShow> tvShowLookup = tvShowRepo.CreateAssetLookup();
            IDictionary<uint, Movie> movieLookup = movieRepo.CreateAssetLookup();

            // Movie rows are collected here and removed after the loop, because removing them from
            // results while enumerating it would throw.
            IList<Telemetry.MediaStat> moviesToRemove = new List<Telemetry.MediaStat>();
            foreach (Telemetry.MediaStat stat in results)
            {
                TVShow tvShow;
                // A hash found among TV shows wins even if it also matches a movie, since movies
                // are only checked when the TV show lookup misses.
                if (tvShowLookup.TryGetValue(stat.Hash, out tvShow))
                {
                    stat.Name = tvShow.Name;
                    stat.FriendlyName = tvShow.FriendlyName;
                }
                else if (movieLookup.ContainsKey(stat.Hash))
                {
                    moviesToRemove.Add(stat);
                }
                else
                {
                    log.Warning("Unknown tv show hash encountered in data returned from Vertica. Hash: {0}", stat.Hash);
                }
            }
            

            // Except builds a new list without the collected movie rows, and it yields each
            // remaining element only once, judged by the stat type's equality.
            return results.Except(moviesToRemove).ToList();
        }

        #endregion // Private Methods
    } // VerticaTVShowReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Media
