/*
 * Returns clip usage for one build from Vertica, replacing the numeric dictionary and clip ids in
 * each row with asset names where the repositories know them. Rows are kept when a lookup fails,
 * and a warning is logged. The exception is a set category filter, which drops rows whose
 * dictionary is unknown or belongs to another category. Rows are changed in place and collected
 * into a new list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using NHibernate.Criterion;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry.Debug;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using Clip = LORVIVIO.Statistics.Domain.Entities.GameAssets.Clip;
using ClipDictionary = LORVIVIO.Statistics.Domain.Entities.GameAssets.ClipDictionary;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    [Export(typeof(IStatsReport))]
    internal class VerticaClipUsageReport : VerticaReportBase<List<ClipUsageStat>>
    {
        #region Constants

        private const String c_name = "VerticaClips";

        #endregion

        #region Properties

        [ReportParameter(Required = true)]
        public string BuildIdentifier { get; set; }

        [ReportParameter]
        public string ClipDictionaryCategoryName { get; set; }
        /// <summary>
        /// Null when ClipDictionaryCategoryName is null, empty or not a category name, in which
        /// case no filtering happens. Matching ignores case.
        /// </summary>
        public ClipDictionaryCategory? Category
        {
            get 
            {
                ClipDictionaryCategory? result = null;

                ClipDictionaryCategory parsed;
                if (!string.IsNullOrEmpty(this.ClipDictionaryCategoryName) &&
                    Enum.TryParse<ClipDictionaryCategory>(this.ClipDictionaryCategoryName, true, out parsed))
                {
                    result = parsed;
                }

                return (result);
            }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VerticaClipUsageReport()
            : base(c_name)
        {

        }

        #endregion

        protected override List<ClipUsageStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            ClipUsageParams reportParams = new ClipUsageParams();

            reportParams.Builds = new List<uint>();
            // Only a single build is queried; the base class converts its identifier into a
            // version number.
            reportParams.Builds.Add(ConvertBuildIdentifierToVersion(this.BuildIdentifier));

            List<ClipUsageStat> gameData = null;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                gameData = ((List<ClipUsageStat>)client.RunReport(ReportNames.ClipUsageReport, reportParams));
            }

            List<ClipUsageStat> resultData = new List<ClipUsageStat>();
            // A null result from the client leaves resultData empty, so the method returns an
            // empty list rather than null.
            if (gameData != null)
            {
                IGameAssetRepository<ClipDictionary> clipDictionaryRepository = ((IGameAssetRepository<ClipDictionary>)locator.GetRepository<ClipDictionary>());
                IGameAssetRepository<Clip> clipRepository = ((IGameAssetRepository<Clip>)locator.GetRepository<Clip>());

                DetachedCriteria clipCriteria = DetachedCriteria.For<Clip>();
                DetachedCriteria clipDictionaryCriteria = DetachedCriteria.For<ClipDictionary>();

                IList<Clip> gameClips = locator.FindAll<Clip>(clipCriteria);
                IList<ClipDictionary> gameClipDictionaries = locator.FindAll<ClipDictionary>(clipDictionaryCriteria);

                // Both lookups map a numeric asset id to its asset, and numeric ids are what the
                // Vertica rows carry in their name fields.
                IDictionary<uint, Clip> clipIdLookup = clipRepository.CreateAssetLookup();
                IDictionary<uint, ClipDictionary> clipDictionaryIdLookup = clipDictionaryRepository.CreateAssetLookup();

                foreach (ClipUsageStat stat in gameData)
                {
                    // DictionaryName arrives as a decimal id string. A non-numeric value throws
                    // FormatException and ends the whole report.
                    uint clipDictionaryId = UInt32.Parse(stat.DictionaryName);
                    ClipDictionary dictionary;
                    if (!clipDictionaryIdLookup.TryGetValue(clipDictionaryId, out dictionary))
                    {
                        log.Warning("Unknown clip dictionary hash encountered in data returned from Vertica. Hash: {0}", stat.DictionaryName);
                    }

                    // Category was specified, so filter any clip dictionaries out that are not in the correct category.
                    if (this.Category != null)
                    {
                        // Under a filter, a row with an unknown dictionary is dropped because its
                        // category cannot be checked. Without a filter, such a row is kept with
                        // its raw id.
                        if (dictionary == null)
                            continue;

                        // Throws InvalidOperationException if a known dictionary has no category.
                        ClipDictionaryCategory cat = dictionary.Category.Value;
                        if (cat != this.Category)
                            continue;
                    }

                    if (dictionary != null)
                    {
                        stat.DictionaryName = dictionary.Name;
                    }
                    
                    // For example, a row ("123", "456") becomes (A, B) when 123 maps to dictionary
                    // A and 456 to clip B. An unknown 456 keeps its id string. ClipName is parsed
                    // the same way as DictionaryName and throws FormatException if it is not
                    // numeric.
                    uint clipId = UInt32.Parse(stat.ClipName);
                    if (clipIdLookup.ContainsKey(clipId))
                    {
                        stat.ClipName = clipIdLookup[clipId].Name;
                    }
                    else
                    {
                        log.Warning("Unknown clip hash encountered in data returned from Vertica. Hash: {0}", stat.ClipName);
                    }
                    resultData.Add(stat);
                }
            }
            return (resultData);
        }

    }
}
