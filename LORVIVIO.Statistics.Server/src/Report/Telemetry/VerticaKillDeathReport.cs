namespace LORVIVIO.Statistics.Server.Report.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Statistics.Common;
    using LORVIVIO.Statistics.Common.Config;
    using LORVIVIO.Statistics.Common.Model;
    using LORVIVIO.Statistics.Common.Model.Telemetry;
    using LORVIVIO.Statistics.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.Common.Vertica.Report.ReportDto;
    using LORVIVIO.Statistics.Client.Vertica.Client;
    using LORVIVIO.Statistics.Domain.Entities.GameAssets;
    using LORVIVIO.Statistics.Server.Repository;

    /// <summary>
    /// 
    /// </summary>
    [Export(typeof(IStatsReport))]
    class VerticaKillDeathReport : VerticaTelemetryReportBase<List<KillDeathStat>>
    {
        #region Constants
        /// <summary>
        /// Name passed to the base class; it identifies this report among the other exported
        /// reports.
        /// </summary>
        private const string c_name = "VerticaKillDeath";
        #endregion

        #region Properties
        /// <summary>
        /// Determines whether this query runs in kill mode (true) or death mode (false).
        /// </summary>
        [ReportParameter(Required = true)]
        public bool KillMode { get; set; }

        /// <summary>
        /// Optional restriction to match type - if specified the heatmap data is restricted
        /// to this match type.
        /// </summary>
        [ReportParameter]
        public List<string> MatchTypeNames { get; set; }

        /// <summary>
        /// The actual match types to restrict the results to.
        /// </summary>
        public IList<MatchType> MatchTypes
        {
            // Unparseable match type names are dropped silently. MatchTypeNames must not be null,
            // because the loop reads it directly.
            get
            {
                IList<MatchType> results = new List<MatchType>();
                MatchType converted;
                foreach (String matchType in this.MatchTypeNames)
                {
                    if (Enum.TryParse(matchType, out converted))
                    {
                        results.Add(converted);
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Optional freeroam-only restriction - if this flag is set only freeroam data will be
        /// queried.
        /// </summary>
        [ReportParameter]
        public bool FreeroamOnly { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        public VerticaKillDeathReport()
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
        protected override List<KillDeathStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // Setup the parameters for the report
            KillDeathParams parameters = new KillDeathParams();
            // These report-specific fields are set before SetDefaultParams, which then fills the
            // shared telemetry filters.
            parameters.KillsOrDeaths = (this.KillMode ? KillDeathMode.Kills : KillDeathMode.Deaths);
            parameters.MatchTypeRestrictions = this.MatchTypes;
            parameters.FreeroamOnly = this.FreeroamOnly;
            SetDefaultParams(locator, parameters);

            // Run the report
            List<KillDeathStat> results;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                results = client.RunReport<List<KillDeathStat>>(
                    ReportNames.KillDeathReport, parameters);
            }

            // Get the weapons
            IList<Weapon> weapons = locator.CreateCriteria<Weapon>().List<Weapon>();

            // Convert the weapon hashes (and store the asset too if desired!)
            IDictionary<uint, Weapon> weaponLookup =
                weapons.ToDictionary(item => uint.Parse(item.Identifier));
            Weapon weapon;
            foreach (KillDeathStat stat in (results ?? new List<KillDeathStat>()))
            {
                // An unknown weapon hash is logged and the stat is kept without a name. A null
                // result from the query is returned as it is.
                if (weaponLookup.TryGetValue(stat.WeaponHash, out weapon))
                {
                    stat.WeaponName = weapon.Name;
                    stat.WeaponFriendlyName = weapon.FriendlyName;
                }
                else
                {
                    log.Warning("Unknown weapon hash encountered in data returned from Vertica. Hash: {0}",
                        stat.WeaponHash);
                }
            }

            return results;
        }
        #endregion
    } // VerticaKillDeathReport
} // LORVIVIO.Statistics.Server.Report.Telemetry
