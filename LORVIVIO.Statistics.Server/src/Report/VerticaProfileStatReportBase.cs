using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Domain.Entities.Profile;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// Base for Vertica profile stat reports: the platforms, age range, countries, social club
    /// users and gamers whose profile stats a report covers. Profile stats are a player's
    /// current values, so the date range is left to the reports that take one.
    /// </summary>
    internal abstract class VerticaProfileStatReportBase<TResult> : VerticaReportBase<TResult>
    {
        #region Import Properties
        /// <summary>
        /// Names of the platforms to restrict the report to; none means every platform.
        /// </summary>
        [ReportParameter]
        public List<String> PlatformNames { get; set; }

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
        public VerticaProfileStatReportBase(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Fills the player restrictions of the Vertica report parameters from this report's
        /// parameter properties; the dates the parameters already hold are kept.
        /// </summary>
        protected void SetDefaultParams(IRepositoryLocator locator, ProfileStatParams parameters)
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

        /// <summary>
        /// Pairs each stat name with the default value of its stored definition, in the order
        /// the names are given. A name with no stored definition is left out; of several
        /// definitions of one name the first is used.
        /// </summary>
        protected IList<Tuple<String, String>> GetDefaultStatValues(IRepositoryLocator locator, IList<String> statNames)
        {
            IList<ProfileStatDefinition> definitions = locator.FindAll<ProfileStatDefinition>(
                DetachedCriteria.For<ProfileStatDefinition>().Add(Restrictions.In("Name", statNames.ToArray())));
            IDictionary<String, String> defaults = new Dictionary<String, String>();
            foreach (ProfileStatDefinition definition in definitions)
            {
                if (!defaults.ContainsKey(definition.Name))
                {
                    defaults.Add(definition.Name, definition.DefaultValue);
                }
            }

            return statNames.Where(name => defaults.ContainsKey(name))
                .Select(name => Tuple.Create(name, defaults[name]))
                .ToList();
        }
        #endregion // Protected Methods
    } // VerticaProfileStatReportBase<TResult>
} // LORVIVIO.Statistics.Server.Report
