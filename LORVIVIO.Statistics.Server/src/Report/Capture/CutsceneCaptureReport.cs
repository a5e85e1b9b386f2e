/*
 * Runs the cutscene capture query on the Vertica server and then swaps the hash keys in the CPU,
 * GPU and thread result sets for readable names. Generate builds a zone name from CutsceneName and
 * hashes it. It sends that hash and the converted platform through ReportClient. It then hands
 * each result set to a helper, which loads a hash-to-name map from the repository locator and
 * collects old/new key pairs. UpdateKeys renames the keys only after each scan is done. Hashes
 * with no known name keep their hash key and are logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate.Criterion;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Statistics.Captures.Historical;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.Captures;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Base.Security.Cryptography;

namespace LORVIVIO.Statistics.Server.Report.Capture
{
    [Export(typeof(IStatsReport))]
    internal class CutsceneCaptureReport : VerticaReportBase<HistoricalZoneResults>
    {
        #region Private Fields
        private const string c_name = "CutsceneCaptures";
        #endregion
        #region Properties
        [ReportParameter(Required = true)]
        public string PlatformName { get; set; }
        protected Platform.Platform Platform
        {
            get
            {
                // Parsing ignores case, so "xbox" and "XBOX" give the same member. A name that is
                // not a member of Platform makes Enum.Parse throw, and it is parsed again on each
                // read.
                return (Platform.Platform)Enum.Parse(typeof(Platform.Platform), PlatformName, true);
            }
        }
        [ReportParameter(Required = true)]
        public string CutsceneName { get; set; }
        #endregion
        #region Constructor(s)
        public CutsceneCaptureReport()
            : base(c_name)
        {
        }
        #endregion
        #region Overriden Methods

        protected override HistoricalZoneResults Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // For example, CutsceneName "intro" gives "zone_intro". That same string is hashed for
            // the query and later written into results.ZoneName.
            string zoneName = String.Format("zone_{0}", this.CutsceneName);
            CutsceneCaptureParams parameters = new CutsceneCaptureParams();
            parameters.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            // The query identifies the zone by this hash, not by its name, so the name must be
            // built exactly as on the line above.
            parameters.ZoneHash = OneAtATime.ComputeHash(zoneName);

            HistoricalZoneResults results;
            // The using block disposes the client as soon as the single report call returns.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // If the call gives null, the renaming below is skipped and null is returned to
                // the caller.
                results = (HistoricalZoneResults)client.RunReport(ReportNames.CutsceneCaptureReport, parameters);
            }

            // Update the names in the result set
            if (results != null)
            {
                results.ZoneName = zoneName;
                UpdateCpuNames(results.CpuResults, locator, log);
                UpdateGpuNames(results.GpuResults, locator, log);
                UpdateThreadNames(results.ThreadResults, locator, log);
            }
            return results;
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// Renames at two levels: the keys of PerSetResults, and the metric keys inside each set.
        /// Every CaptureCpuSet and CaptureCpuMetric is loaded with an unrestricted criteria.
        /// ToDictionary throws if two rows share a hash.
        /// </summary>
        private void UpdateCpuNames(HistoricalCpuResults results, IRepositoryLocator locator, ILog log)
        {
            DetachedCriteria setCriteria = DetachedCriteria.For<CaptureCpuSet>();
            IList<CaptureCpuSet> cpuSets = locator.FindAll<CaptureCpuSet>(setCriteria);
            IDictionary<String, String> setDict =
                cpuSets.ToDictionary(item => item.Hash.ToString(), item => (String)item.Name);

            DetachedCriteria metricCriteria = DetachedCriteria.For<CaptureCpuMetric>();
            IList<CaptureCpuMetric> cpuMetrics = locator.FindAll<CaptureCpuMetric>(metricCriteria);
            IDictionary<String, String> metricDict =
                cpuMetrics.ToDictionary(item => item.Hash.ToString(), item => (String)item.Name);

            // Set renames are gathered across all sets and applied after the loop, because the
            // loop is still enumerating PerSetResults.Values.
            List<KeyValuePair<String, String>> setReplacements = new List<KeyValuePair<String, String>>();
            List<KeyValuePair<String, String>> metricReplacements;
            foreach (HistoricalCpuSetResult setResult in results.PerSetResults.Values)
            {
                // SetName still holds the hash here, so it is both the lookup key and the field
                // that is rewritten with the readable name.
                if (setDict.ContainsKey(setResult.SetName))
                {
                    setReplacements.Add(new KeyValuePair<String, String>(setResult.SetName, setDict[setResult.SetName]));
                    setResult.SetName = setDict[setResult.SetName];
                }
                else
                {
                    log.Warning("Unknown cpu set hash encountered in data returned from Vertica. Hash: {0}", setResult.SetName);
                }

                // A new list for each set, so one set's metric renames are never applied to
                // another set's dictionary.
                metricReplacements = new List<KeyValuePair<String, String>>();
                foreach (String metricKey in setResult.PerMetricResults.Keys)
                {
                    if (metricDict.ContainsKey(metricKey))
                    {
                        metricReplacements.Add(new KeyValuePair<String, String>(metricKey, metricDict[metricKey]));
                    }
                    else
                    {
                        log.Warning("Unknown cpu metric hash encountered in data returned from Vertica. Hash: {0}", metricKey);
                    }
                }

                // This can run inside the loop because the loop enumerates PerSetResults, not this
                // set's PerMetricResults.
                this.UpdateKeys(setResult.PerMetricResults, metricReplacements);
            }
            this.UpdateKeys(results.PerSetResults, setReplacements);
        }

        /// <summary>
        /// Draw lists are matched by their asset Identifier, not a numeric hash, through the
        /// DrawList game asset repository.
        /// </summary>
        private void UpdateGpuNames(HistoricalGpuResults results, IRepositoryLocator locator, ILog log)
        {
            // The cast fails at runtime unless the repository registered for DrawList implements
            // IGameAssetRepository.
            IGameAssetRepository<Domain.Entities.GameAssets.DrawList> repository =
                (IGameAssetRepository<Domain.Entities.GameAssets.DrawList>)locator.GetRepository<Domain.Entities.GameAssets.DrawList>();
            IDictionary<String, String> drawlistDict =
                repository.FindAll().ToDictionary(item => item.Identifier, item => (String)item.Name);
            List<KeyValuePair<String, String>> replacements = new List<KeyValuePair<String, String>>();
            foreach (String key in results.PerDrawListResults.Keys)
            {
                if (drawlistDict.ContainsKey(key))
                {
                    replacements.Add(new KeyValuePair<String, String>(key, drawlistDict[key]));
                }
                else
                {
                    log.Warning("Unknown gpu name (draw list) hash encountered in data returned from Vertica. Hash: {0}", key);
                }
            }
            
            this.UpdateKeys(results.PerDrawListResults, replacements);
        }

        /// <summary>
        /// Same pattern as the GPU names, but it uses CaptureThreadName rows and converts their
        /// hashes to strings to match the keys of results.Results.
        /// </summary>
        private void UpdateThreadNames(HistoricalThreadResults results, IRepositoryLocator locator, ILog log)
        {
            DetachedCriteria threadCriteria = DetachedCriteria.For<CaptureThreadName>();
            IList<CaptureThreadName> threadNames = locator.FindAll<CaptureThreadName>(threadCriteria);
            IDictionary<String, String> nameDict =
                threadNames.ToDictionary(item => item.Hash.ToString(), item => (String)item.Name);

            List<KeyValuePair<String, String>> replacements = new List<KeyValuePair<String, String>>();
            foreach (String key in results.Results.Keys)
            {
                if (nameDict.ContainsKey(key))
                {
                    replacements.Add(new KeyValuePair<String, String>(key, nameDict[key]));
                }
                else
                {
                    log.Warning("Unknown thread hash encountered in data returned from Vertica. Hash: {0}", key);
                }
            }
            
            this.UpdateKeys(results.Results, replacements);
        }

        /// <summary>
        /// Moves each value from its old key to its new key, in list order. For example, {"123": v}
        /// with ("123", "Main") becomes {"Main": v}. The indexer throws if an old key is missing,
        /// and assigning to an existing new key overwrites that entry's value.
        /// </summary>
        private void UpdateKeys<T>(IDictionary<String, T> dict, IList<KeyValuePair<String, String>> replacements)
        {
            T value;
            foreach (KeyValuePair<String, String> entry in replacements)
            {
                value = dict[entry.Key];
                dict.Remove(entry.Key);
                dict[entry.Value] = value;
            }
        }
        #endregion
    } // CutsceneCaptureReport
} // LORVIVIO.Statistics.Server.Report.Capture
