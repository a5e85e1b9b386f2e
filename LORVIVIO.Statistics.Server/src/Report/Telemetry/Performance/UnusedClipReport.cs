/*
 * Lists animation clips that never appear in telemetry for a set of data builds. Clip usage for
 * those builds is pulled from Vertica into a set of dictionary and clip pairs. Every clip
 * dictionary stat of the source build is then walked, optionally filtered by category. Each clip
 * whose pair is absent from the set is reported with zero plays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry.Debug;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    [Export(typeof(IStatsReport))]
    internal class UnusedClipReport : VerticaReportBase<List<ClipUsageStat>>
    {
        #region Constants

        private const String c_name = "UnusedClips";

        #endregion

        #region Properties
        
        [ReportParameter(Required = true)]
        public string SourceBuildIdentifier {get;set;}

        [ReportParameter(Required = true)]
        public List<string> DataBuildIdentifiers {get;set;}

        [ReportParameter]
        public string ClipDictionaryCategoryName { get; set; }
        /// <summary>
        /// Returns null, meaning no category filter, when the name is null, empty or not a
        /// ClipDictionaryCategory name. Matching ignores case.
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
        public UnusedClipReport()
            : base(c_name)
        {

        }

        #endregion

        protected override List<ClipUsageStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            ClipUsageParams reportParams = new ClipUsageParams();

            reportParams.Builds = new List<uint>();
            // The base class converts each data build identifier into a version number; an empty
            // list sends no builds.
            reportParams.Builds.AddRange(this.DataBuildIdentifiers.Select(item => ConvertBuildIdentifierToVersion(item)));

            // Map of clip dictionary to clips that are used.
            ISet<KeyValuePair<string, string>> usedClips = new HashSet<KeyValuePair<string, string>>();

            // Pull the clip stats form db.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                List<ClipUsageStat> gameData = ((List<ClipUsageStat>)client.RunReport(ReportNames.ClipUsageReport, reportParams));
                foreach (ClipUsageStat item in gameData)
                {
                    // Pairs are keyed by the DictionaryName and ClipName values exactly as Vertica
                    // returns them, and the set drops duplicate rows. These values are matched
                    // below against asset identifiers, not against names.
                    usedClips.Add(new KeyValuePair<string, string>(item.DictionaryName, item.ClipName));
                }
            }
            
            // Get all the clip dictionaries for the source build.
            IClipDictionaryStatRepository clipDictionaryStatRepository = ((IClipDictionaryStatRepository)locator.GetRepository<ClipDictionaryStat>());
            Build sourceBuild = locator.GetAssetByIdentifier<Build>(this.SourceBuildIdentifier, true);
            // The clip stats of these dictionaries form the full clip list that usage is checked
            // against.
            IEnumerable<ClipDictionaryStat> clipDictionaries = clipDictionaryStatRepository.GetStatsForBuild(sourceBuild, true, false);

            List<ClipUsageStat> results = new List<ClipUsageStat>();
            Console.WriteLine("Clip Dictionaries: {0}", clipDictionaries.Count());
            foreach (ClipDictionaryStat clipDictionary in clipDictionaries)
            {
                // The Category property reparses the name for every dictionary. When a filter is
                // set, a dictionary whose Category is null throws InvalidOperationException from
                // .Value.
                if (this.Category != null)
                {
                    if (this.Category != clipDictionary.Category.Value)
                        continue;
                }

                foreach (ClipStat clip in clipDictionary.ClipStats)
                {
                    // For example, if Vertica returned only (D, C1) and dictionary D holds clips
                    // C1 and C2, only C2 is added.
                    if (!usedClips.Contains(new KeyValuePair<string, string>(clipDictionary.Asset.Identifier, clip.Asset.Identifier)))
                    {
                        // The output uses display names rather than identifiers. It falls back to
                        // the default category when the dictionary has none, and fixes TimesPlayed
                        // at 0 because these clips never appear in the data.
                        results.Add(new ClipUsageStat() { DictionaryName = clipDictionary.Asset.Name, ClipName = clip.Asset.Name, Category = clipDictionary.Category.GetValueOrDefault(), TimesPlayed = 0 });
                    }
                }
            }

            return (results);
        }

    }
}
