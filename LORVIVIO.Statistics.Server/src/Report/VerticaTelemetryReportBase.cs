using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Server.Report.Util;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// Base for Vertica telemetry reports: the platforms, date range, age range, countries,
    /// social club users and gamers every telemetry report can be restricted to.
    /// </summary>
    internal abstract class VerticaTelemetryReportBase<TResult> : VerticaReportBase<TResult>
    {
        #region Import Properties
        /// <summary>
        /// Names of the platforms to restrict the report to; none means every platform.
        /// </summary>
        [ReportParameter]
        public List<String> PlatformNames { get; set; }

        /// <summary>
        /// Start of the date range (inclusive); null leaves it open.
        /// </summary>
        [ReportParameter]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// End of the date range (inclusive); null leaves it open.
        /// </summary>
        [ReportParameter("ValidateEndDate", typeof(Validation))]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Minimum age of the gamers to include (inclusive); null for no restriction.
        /// </summary>
        [ReportParameter]
        public Int32? AgeMin { get; set; }

        /// <summary>
        /// Maximum age of the gamers to include (inclusive); null for no restriction.
        /// </summary>
        [ReportParameter]
        public Int32? AgeMax { get; set; }

        /// <summary>
        /// Countries of the gamers to include (e.g. "US"); none means every country.
        /// </summary>
        [ReportParameter]
        public List<String> CountryCodes { get; set; }

        /// <summary>
        /// Social club user names to restrict the report to.
        /// </summary>
        [ReportParameter]
        public List<String> SocialClubUserNames { get; set; }

        /// <summary>
        /// Social club user groups whose users the report is restricted to.
        /// </summary>
        [ReportParameter]
        public List<String> SocialClubUserGroups { get; set; }

        /// <summary>
        /// Gamer handle and platform name pairs to restrict the report to.
        /// </summary>
        [ReportParameter]
        public List<Tuple<String, String>> GamerHandlePlatformPairs { get; set; }

        /// <summary>
        /// Gamer groups whose gamers the report is restricted to.
        /// </summary>
        [ReportParameter]
        public List<String> GamerGroups { get; set; }
        #endregion // Import Properties

        #region Constructor(s)
        public VerticaTelemetryReportBase(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Fills the telemetry restrictions of the Vertica report parameters from this report's
        /// parameter properties.
        /// </summary>
        protected void SetDefaultParams(IRepositoryLocator locator, TelemetryParams parameters)
        {
            // Platforms: names that don't parse or have no TELLAVO platform are skipped; when
            // none were given every valid platform is queried.
            ISet<TELLAVOPlatform> platforms = new HashSet<TELLAVOPlatform>();
            foreach (String platformName in (this.PlatformNames ?? new List<String>()))
            {
                LORVIVIO.Platform.Platform platform;
                TELLAVOPlatform tellavoPlatform;
                if (Enum.TryParse(platformName, true, out platform) &&
                    TryConvertPlatformToTELLAVOPlatform(platform, out tellavoPlatform))
                {
                    platforms.Add(tellavoPlatform);
                }
            }
            parameters.Platforms = (platforms.Any() ? platforms : TELLAVOPlatformUtils.GetValidPlatforms()).ToList();

            parameters.StartDate = this.StartDate;
            parameters.EndDate = this.EndDate;
            parameters.AgeMin = this.AgeMin;
            parameters.AgeMax = this.AgeMax;
            parameters.CountryCodes = (this.CountryCodes ?? new List<String>()).ToList();

            ISet<String> socialClubUserNames = new HashSet<String>();
            if (this.SocialClubUserNames != null && this.SocialClubUserNames.Any())
            {
                socialClubUserNames.AddRange(this.SocialClubUserNames);
            }
            if (this.SocialClubUserGroups != null && this.SocialClubUserGroups.Any())
            {
                socialClubUserNames.AddRange(ConvertUserGroups(locator, this.SocialClubUserGroups));
            }
            parameters.SocialClubUsernames = socialClubUserNames.ToList();

            // A set, so a gamer named both directly and through a group is sent once.
            ISet<Tuple<String, TELLAVOPlatform>> pairs = new HashSet<Tuple<String, TELLAVOPlatform>>();
            if (this.GamerHandlePlatformPairs != null && this.GamerHandlePlatformPairs.Any())
            {
                pairs.AddRange(ConvertGamerPlatformTuples(this.GamerHandlePlatformPairs));
            }
            if (this.GamerGroups != null && this.GamerGroups.Any())
            {
                pairs.AddRange(ConvertGamerGroups(locator, this.GamerGroups));
            }
            parameters.GamerHandlePlatformPairs = pairs.ToList();
        }
        #endregion // Protected Methods
    } // VerticaTelemetryReportBase<TResult>
} // LORVIVIO.Statistics.Server.Report
