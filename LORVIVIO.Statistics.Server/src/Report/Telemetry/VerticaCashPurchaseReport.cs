using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate.Criterion;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Model;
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
using LORVIVIO.Statistics.Server.Report.Telemetry;

using TELLAVOPlatform = LORVIVIO.TELLAVO.TELLAVOPlatform;

namespace LORVIVIO.Statistics.Server.Report.Telemetry
{
    /// <summary>
    /// 
    /// </summary>
    [Export(typeof(IStatsReport))]
    class VerticaCashPurchaseReport : VerticaReportBase<CashPurchaseData>
    {
        #region Constants
        /// <summary>
        /// Name passed to the base class; it identifies this report among the other exported
        /// reports.
        /// </summary>
        private const string c_name = "VerticaCashPurchases";
        #endregion

        #region Properties
        /// <summary>
        /// The platform of the gamer(s) to restrict this query to (e.g. "GameConsole", "PC"). Null or
        /// empty means that all platforms are included. This is the serialized way to transport the
        /// platform strings so it can be translated into actual TELLAVO Platform objects.
        /// </summary>
        [ReportParameter]
        public List<String> PlatformNames { get; set; }

        /// <summary>
        /// The actual platform types that indicate which platforms should be included in the report
        /// results. This converts the given names into actual platforms.
        /// </summary>
        public IList<LORVIVIO.Platform.Platform> Platforms
        {
            // Names that do not parse as a Platform value are dropped silently, so an all-invalid
            // list yields an empty result. PlatformNames must not be null, because the loop reads
            // it directly.
            get
            {
                IList<LORVIVIO.Platform.Platform> platforms = new List<LORVIVIO.Platform.Platform>();
                LORVIVIO.Platform.Platform converted;
                foreach (String platformName in this.PlatformNames)
                {
                    if (Enum.TryParse(platformName, out converted))
                    {
                        platforms.Add(converted);
                    }
                }
                // A new list is built on every read, so callers that read this property repeatedly
                // will parse the names again each time.
                return platforms;
            }
        }

        /// <summary>
        /// The start date to restrict this query to (inclusive). Required.
        /// </summary>
        [ReportParameter(Required = true)]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The end date to restrict this query to (inclusive). Required.
        /// </summary>
        [ReportParameter(Required = true)]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The minimum age of gamers to include in this report, inclusive (>= _AgeMin_). Can be null or
        /// negative to specify no restriction.
        /// </summary>
        [ReportParameter]
        public Int32? AgeMin { get; set; }

        /// <summary>
        /// The maximum age of gamers to include in this report, inclusive (<= _AgeMax_). Can be null or
        /// negative to specify no restriction.
        /// </summary>
        [ReportParameter]
        public Int32? AgeMax { get; set; }

        /// <summary>
        /// The countries of the gamer(s) to restrict this query to (e.g. "US"). Null or empty means
        /// that all countries are included.
        /// </summary>
        [ReportParameter]
        public List<String> CountryCodes { get; set; }

        /// <summary>
        /// The SocialClub usernames of the gamer(s) to restrict this query to. Null or empty means
        /// that all gamers are queried.
        /// </summary>
        [ReportParameter]
        public List<String> SocialClubUserNames { get; set; }

        /// <summary>
        /// The SocialClub user groups of the gamer(s) to restrict this query to. Null or empty means
        /// that all groups are queried.
        /// </summary>
        [ReportParameter]
        public List<String> SocialClubUserGroups { get; set; }

        /// <summary>
        /// A list of tuples which contain a gamer handle and platform id for a gamer account to be
        /// included in this query. The Item1 property must have the gamer handle and the Item2 property
        /// must have the gamer's platform string. Null or empty means that all gamers are queried.
        /// </summary>
        [ReportParameter]
        public List<Tuple<String, String>> GamerHandlePlatformPairs { get; set; }

        /// <summary>
        /// A list of group names that correspond to gamer groups whose profiles should be included
        /// in the telemetry stats. No group name means that all groups are queried.
        /// </summary>
        [ReportParameter]
        public List<String> GamerGroups { get; set; }

        /// <summary>
        /// The grouping to use when grouping the dates.
        /// </summary>
        [ReportParameter(Required = true)]
        [Description("Valid values are HOURLY, DAILY, WEEKLY, MONTHLY, YEARLY.")]
        public String Grouping { get; set; }
        
        /// <summary>
        /// The actual grouping mode to use when grouping the dates.
        /// </summary>
        public DateTimeGroupMode GroupMode
        {
            // Parsing ignores case, so "daily" and "DAILY" both work. A null or unrecognised
            // Grouping falls back to Month instead of raising an error.
            get
            {
                DateTimeGroupMode mode;
                if (!Enum.TryParse(this.Grouping, true, out mode))
                {
                    mode = DateTimeGroupMode.Month;
                }
                return mode;
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public VerticaCashPurchaseReport()
            : base(c_name)
        {
            
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Generates the report data.
        /// </summary>
        /// <param name="locator"></param>
        protected override CashPurchaseData Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // Only active packs are loaded. They supply both the amounts allowed in the query and
            // the names used to label the results.
            IList<CashPack> activeCashPacks = locator.CreateCriteria<CashPack>()
                .Add(Restrictions.Eq("Active", true))
                .List<CashPack>();

            CashPurchaseParams parameters = new CashPurchaseParams();
            // Parameters are built from the same active pack list that is used for the name
            // lookup, so the two always agree.
            SetParams(locator, parameters, activeCashPacks);

            CashPurchaseData report;

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                report =
                    client.RunReport<CashPurchaseData>
                    (LORVIVIO.Statistics.Common.Vertica.Report.ReportNames.CashPurchaseReport, parameters);
            }

            // Get the in-game amounts to pack names
            IDictionary<uint, CashPack> packLookup =
                activeCashPacks.ToDictionary(item => item.InGameAmount);

            // A pack is matched by its in-game amount. Amounts with no active pack are logged and
            // left without a name.
            foreach (HistoricalCashPurchaseStats stat in report.CashPackData)
            {
                if (packLookup.ContainsKey(stat.InGameAmount))
                {
                    stat.CashPackName = packLookup[stat.InGameAmount].Name;
                }
                else
                {
                    log.Warning("Unable to resolve cash pack name for in game amount of {0}.",
                        stat.InGameAmount);
                }
            }
            return report;
        }

        private void SetParams(
            IRepositoryLocator locator,
            CashPurchaseParams parameters,
            IList<CashPack> activeCashPacks)
        {
            parameters.StartDate = this.StartDate;
            parameters.EndDate = this.EndDate;
            parameters.GroupMode = this.GroupMode;
            parameters.AgeMin = this.AgeMin;
            parameters.AgeMax = this.AgeMax;
            // Duplicate country codes are removed before they are sent. CountryCodes must not be
            // null here.
            parameters.CountryCodes = this.CountryCodes.Distinct().ToList();

            // Convert platforms if any are given
            if (this.Platforms.Any())
            {
                // A set, so two names that map to the same TELLAVO platform are sent only once.
                ISet<TELLAVOPlatform> results = new HashSet<TELLAVOPlatform>();
                TELLAVOPlatform convertedPlatform;
                foreach (LORVIVIO.Platform.Platform platform in this.Platforms)
                {
                    // Platforms with no TELLAVO equivalent are skipped. If none convert, an empty list
                    // is sent rather than falling back to all platforms.
                    if (TryConvertPlatformToTELLAVOPlatform(platform, out convertedPlatform))
                    {
                        results.Add(convertedPlatform);
                    }
                }
                parameters.Platforms = results.ToList();
            }
			else
			{
				// When no names parse to a platform, every valid TELLAVO platform is included.
				parameters.Platforms = LORVIVIO.TELLAVO.TELLAVOPlatformUtils.GetValidPlatforms().ToList();
			}

            // Convert user groups
            ISet<String> socialClubUserNames = new HashSet<String>();
            if (this.SocialClubUserNames.Any())
            {
                socialClubUserNames.AddRange(this.SocialClubUserNames);
            }
            if (this.SocialClubUserGroups.Any())
            {
                socialClubUserNames.AddRange(ConvertUserGroups(locator, this.SocialClubUserGroups));
            }
            parameters.SocialClubUsernames = socialClubUserNames.ToList();

            // Convert gamer groups
            ISet<Tuple<String, TELLAVOPlatform>> gamerQueries = new HashSet<Tuple<String, TELLAVOPlatform>>();
            if (this.GamerHandlePlatformPairs.Any())
            {
                gamerQueries.AddRange(ConvertGamerPlatformTuples(this.GamerHandlePlatformPairs));
            }
            if (this.GamerGroups.Any())
            {
                gamerQueries.AddRange(ConvertGamerGroups(locator, this.GamerGroups));
            }
            parameters.GamerHandlePlatformPairs = gamerQueries.ToList();

            // Convert the microtransactions
            parameters.ValidAmounts =
                activeCashPacks.Select(item => item.InGameAmount).ToList();
        }
        #endregion // Methods
    } // VerticaCashPurchaseReport
} // LORVIVIO.Statistics.Server.Report.Telemetry
