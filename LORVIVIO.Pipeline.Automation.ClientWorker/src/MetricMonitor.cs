/*
 * Parses an XML metrics report into a PerfMetrics object and scores it against the metrics already
 * stored for the same location, one location at a time. The constructor reads optional thresholds
 * from the parameters dictionary. AllocatePerfMetrics then resets the per-location state and
 * builds the scalar Thresholds object. ProcessFile fills one PerfMetrics from one report file, and
 * CompareMetrics sums per-metric comparisons for FPS, frame time, exe size, memory heaps, memory
 * buckets and streaming modules, writing a section per location into Body. FailMailFirstCrash and
 * FailMailRemainders build failure mail text from each location's TestComplete and Crashed flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using LORVIVIO.Configuration;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Net;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Pipeline.Automation.ClientWorker.Jobs;
using LORVIVIO.Pipeline.Automation.Common;

using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
{
    internal class MetricMonitor : IMetricMonitor
    {
        // CONSTANTS /////////////////////////////////////////////////////////////
        protected static readonly string LOG_CTXMM = "Metric Monitor";

        #region Environment Variable Recognized
        /// <summary>
        /// Keys looked up in the constructor's parameters dictionary. Each is matched by the
        /// dictionary's own key comparer, spaces included, and an absent key leaves the matching
        /// field at its default.
        /// </summary>
        private static readonly string FPS_THRESHOLD = "FPS Threshold";
        private static readonly string MS_PER_FRAME_THRESHOLD = "MS Per Frame Threshold";
        private static readonly string EXE_SIZE_THRESHOLD = "Exe Size Threshold";
        private static readonly string VIRT_SLOSH_THRESHOLD = "Virt Slosh Threshold";
        private static readonly string PHYS_SLOSH_THRESHOLD = "Phys Slosh Threshold";
        private static readonly string MEM_BUCKET_THRESHOLD = "Mem Bucket Threshold";
        private static readonly string MEM_HEAP_THRESHOLD = "Mem Heap Threshold";
        private static readonly string STREAMING_MODULE_THRESHOLD = "Streaming Module Threshold";
        private static readonly string MEMORY_BUCKET_NAMES = "Memory Bucket Names";
        #endregion
        #region Constants

        /// <summary>
        /// Score that CompareMetrics returns, without comparing any metric, when the existing
        /// average FPS is exactly 0.0.
        /// </summary>
        private const int NEWBASELEVEL = 100;
        #endregion

        #region Private variables
        /// <summary>
        /// Scalar thresholds stay 0 when their key is absent.
        /// </summary>
        private float FPSThreshold;
        private float MSPerFrameThreshold;
        /// <summary>
        /// The ulong thresholds are parsed with Convert.ToUInt64, so a negative or non-numeric
        /// value throws out of the constructor instead of being logged.
        /// </summary>
        private ulong ExeSizeThreshold;
        private ulong VirtSloshThreshold;
        private ulong PhysSloshThreshold;
        /// <summary>
        /// This single value is the threshold for all four size fields of every non-slosh bucket in
        /// CompareMemBuckets.
        /// </summary>
        private ulong MemBucketThreshold;
        /// <summary>
        /// Per-position threshold lists: entry i applies to the heap or module at position i of the
        /// parsed lists, not to one matched by name. They stay null when the key is absent, and the
        /// compare helpers then score nothing for them.
        /// </summary>
        private List<MemoryHeap> MemHeapThreshold;
        private List<StreamingModule> StreamingModuleThreshold;
        /// <summary>
        /// Bucket names in the order ProcessFile must find them in the report. If the key is absent
        /// this stays null, so ProcessFile throws on its Count call and its catch turns that into a
        /// false result.
        /// </summary>
        private IList<string> MemBucketNames;
        #endregion
        #region Constructor(s)

        /// <summary>
        /// Every threshold is optional. A value of the wrong type or format throws out of the
        /// constructor rather than being logged.
        /// </summary>
        public MetricMonitor(CommandOptions options, IDictionary<string, Object> parameters, LORVIVIO.Platform.Platform platform, String exePath, IUniversalLog log, IBranch branch, IList<String> mailRecipients, IList<ISmoketestTarget> targets)
            : base(options, parameters, platform, exePath, log, branch, mailRecipients, targets)
        {
            MetricName = "Perf";

            // Set thresholds
            if (parameters.ContainsKey(FPS_THRESHOLD))
            {
                // Convert.ToSingle accepts a boxed number or a numeric string, and parses a string
                // with the current culture.
                FPSThreshold = Convert.ToSingle(parameters[FPS_THRESHOLD]);
            }

            if (parameters.ContainsKey(MS_PER_FRAME_THRESHOLD))
            {
                MSPerFrameThreshold = Convert.ToSingle(parameters[MS_PER_FRAME_THRESHOLD]);
            }
            
            if (parameters.ContainsKey(EXE_SIZE_THRESHOLD))
            {
                ExeSizeThreshold = Convert.ToUInt64(parameters[EXE_SIZE_THRESHOLD]);
            }
            if (parameters.ContainsKey(VIRT_SLOSH_THRESHOLD))
            {
                VirtSloshThreshold = Convert.ToUInt64(parameters[VIRT_SLOSH_THRESHOLD]);
            }
            if (parameters.ContainsKey(PHYS_SLOSH_THRESHOLD))
            {
                PhysSloshThreshold = Convert.ToUInt64(parameters[PHYS_SLOSH_THRESHOLD]);
            }
            if (parameters.ContainsKey(MEM_BUCKET_THRESHOLD))
            {
                MemBucketThreshold = Convert.ToUInt64(parameters[MEM_BUCKET_THRESHOLD]);
            }
            if (parameters.ContainsKey(STREAMING_MODULE_THRESHOLD))
            {
                // Each entry is one string of five semicolon-separated fields: name, loaded
                // virtual, loaded physical, required virtual, required physical. For example,
                // "X;100;200;300;400" yields module X with LoadedMemVirt 100 and RequiredMemPhys
                // 400.
                StreamingModuleThreshold = new List<StreamingModule>();

                // The value must be a List<object> whose items are strings; any other collection
                // type or a non-string item throws InvalidCastException.
                foreach (object m in (List<object>)parameters[STREAMING_MODULE_THRESHOLD])
                {
                    StreamingModule sm = new StreamingModule();
                    string[] modules = ((string)m).Split(';');
                    // A wrong field count is only logged. With fewer than five fields the indexing
                    // below throws, and with more the extra fields are ignored.
                    if (modules.Length != 5)
                    {
                        log.ErrorCtx(LOG_CTXMM, "STREAMING_MODULE_THRESHOLD mismatch.  Expecting 6 parameters per module.  Found {0}", modules.Length);
                    }
                    sm.Name = modules[0];
                    sm.LoadedMemVirt.Value = Convert.ToUInt64(modules[1]);
                    sm.LoadedMemPhys.Value = Convert.ToUInt64(modules[2]);
                    sm.RequiredMemVirt.Value = Convert.ToUInt64(modules[3]);
                    sm.RequiredMemPhys.Value = Convert.ToUInt64(modules[4]);
                    StreamingModuleThreshold.Add(sm);
                }
            }

            if (parameters.ContainsKey(MEM_HEAP_THRESHOLD))
            {
                // Heap entries have six fields: name, used, free, total, peak, fragmentation. For
                // example, "X;1;2;3;4;5" sets Used to 1 and Frag to 5. Free and Peak are stored,
                // but CompareMemHeaps never reads them.
                MemHeapThreshold = new List<MemoryHeap>();

                foreach (object m in (List<object>)parameters[MEM_HEAP_THRESHOLD])
                {
                    MemoryHeap mh = new MemoryHeap();
                    string[] modules = ((string)m).Split(';');
                    // As with modules, a mismatch is only logged, and fewer than six fields throws
                    // at the first missing index.
                    if (modules.Length != 6)
                    {
                        log.ErrorCtx(LOG_CTXMM, "MEM_HEAP_THRESHOLD mismatch.  Expecting 6 parameters per heap.  Found {0}", modules.Length);
                    }
                    mh.Name = modules[0];
                    mh.Used.Value = Convert.ToUInt64(modules[1]);
                    mh.Free.Value = Convert.ToUInt64(modules[2]);
                    mh.Total.Value = Convert.ToUInt64(modules[3]);
                    mh.Peak.Value = Convert.ToUInt64(modules[4]);
                    mh.Frag.Value = Convert.ToUInt64(modules[5]);
                    MemHeapThreshold.Add(mh);
                }
            }

            if (parameters.ContainsKey(MEMORY_BUCKET_NAMES))
            {
                // Unlike the list-valued thresholds above, this is a single semicolon-separated
                // string; "A;B;C" gives three names, kept in that order.
                String memoryBucketNames = (String)parameters[MEMORY_BUCKET_NAMES];
                MemBucketNames = new List<string>(memoryBucketNames.Split(';'));
            }
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Intantiate the objects for storing performance data
        /// </summary>
        public override void AllocatePerfMetrics()
        {
            // Writes slot i of each per-location collection for every entry of LocationNames, so
            // all of them are indexed by the position of the name in LocationNames. Each slot
            // starts unprocessed, with score 0 and DateTime.MinValue as its last data time.
            for (int i = 0; i < LocationNames.Count(); i++)
            {
                LocationPerfMetrics[i] = new PerfMetrics(DBServerName, DBName, Log);
                LocationPerfMetrics[i].Set(0.0f);

                LocationProcessed[i] = false;
                LocationMetricsScore[i] = 0;
                LocationLastProcessed[i] = null;
                LocationLastProcessedDataTime[i] = DateTime.MinValue;
            }
            // Only the FPS, frame-time, exe-size and two slosh thresholds go into Thresholds.
            // Heap, module and bucket thresholds stay in this class's fields and are read directly
            // by the compare helpers.
            Thresholds = new PerfMetrics(Log, FPSThreshold, MSPerFrameThreshold, ExeSizeThreshold, PhysSloshThreshold, VirtSloshThreshold);
        }
        protected override String AppendMailSubject(int locationIndex)
        {
            // Suffix built from the location's last parsed report; with BuildVersion "12" and CL
            // 3456 it yields " v12 CL3456".
            return String.Format(" v{0} CL{1}", LocationPerfMetrics[locationIndex].BuildVersion, LocationPerfMetrics[locationIndex].CL);
        }
        /// <summary>
        /// Return the first test that crashed (so we can grab it's log and create a report).
        /// </summary>
        /// <param name="emailBody">emailBody where we place the results</param>
        /// <returns></returns>
        public override string FailMailFirstCrash(StringBuilder emailBody)
        {
            // Walks locations in LocationNames order, writing a header for each and PASSED for
            // completed ones. It stops at the first crashed location and returns its name; an
            // empty string means no location crashed. Locations after that first crash get no text
            // here, and FailMailRemainders supplies it.
            var firstTime = true;
            string retVal = "";
            for (int i = 0; i < LocationNames.Count(); i++)
            {
                emailBody.AppendLine("\n========= " + LocationNames.ElementAt(i) + " ========");
                // TestComplete is checked first, so a location flagged both complete and crashed
                // is reported as PASSED.
                if (LocationPerfMetrics[i].TestComplete == true)
                {
                    emailBody.AppendLine("PASSED");
                    continue;
                }
                // A location that is neither complete nor crashed falls through with only its
                // header written.
                if (LocationPerfMetrics[i].Crashed == true)
                {
                    emailBody.AppendLine("CRASHED");
                    if (firstTime)
                    {
                        retVal = LocationNames.ElementAt(i);
                        firstTime = false;
                        return retVal;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// If there's a series of crashes, we can skip copying the log all but the first one.
        /// </summary>
        /// <param name="emailBody"></param>
        public override void FailMailRemainders(StringBuilder emailBody)
        {
            // Complements FailMailFirstCrash. The flag flips at the first crashed location, and
            // from then on every location that did not crash, including ones marked TestComplete,
            // gets a header and DID NOT RUN. Crashed locations after the first get no text at all.
            var firstTime = true;

            for (int i = 0; i < LocationNames.Count(); i++)
            {
                if (LocationPerfMetrics[i].Crashed == true)
                {
                    if (firstTime)
                    {
                        firstTime = false;
                    }
                    continue;
                }
                if (firstTime == false)
                {
                    emailBody.AppendLine("\n========= " + LocationNames.ElementAt(i) + " ========");
                    emailBody.AppendLine("DID NOT RUN");
                }
            }
        }

        protected override bool ProcessFile(string filename, PerfMetrics outPerf)
        {
            // Returns true only when the whole report parsed. On any exception it logs and returns
            // false, and outPerf keeps whatever fields were already set, because each section
            // writes into it as soon as it is parsed.
            Log.MessageCtx(LOG_CTXMM, "Processing file {0}", filename);
            try
            {
                XDocument doc;
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are ignored and no resolver is set, so no external entity or schema is
                // fetched while loading.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(filename, settings))
                {
                    doc = XDocument.Load(reader);
                }

                // The XPath already selects only platform children of the root, so the name check
                // always passes and the first match is used. The value is overwritten at the end
                // of the method by this monitor's own Platform.
                var platforms = doc.XPathSelectElements("/debugLocationMetricsList/platform");
                foreach (XElement platform in platforms)
                {
                    if (String.Equals(platform.Name.ToString(), "platform", StringComparison.CurrentCultureIgnoreCase))
                    {
                        outPerf.Platform = LORVIVIO.Platform.PlatformUtils.PlatformFromString(platform.Value);
                        break;
                    }
                }
                // Build version and changelist follow the same first-match pattern; the build
                // version is kept as text.
                var buildVersions = doc.XPathSelectElements("/debugLocationMetricsList/buildversion");
                foreach (XElement buildVersion in buildVersions)
                {
                    if (String.Equals(buildVersion.Name.ToString(), "buildversion", StringComparison.CurrentCultureIgnoreCase))
                    {
                        outPerf.BuildVersion = buildVersion.Value.ToString();
                        break;
                    }
                }
                var changeLists = doc.XPathSelectElements("/debugLocationMetricsList/changeList");
                foreach (XElement cl in changeLists)
                {
                    if (String.Equals(cl.Name.ToString(), "changeList", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Convert.ToInt32 throws on a non-integer or out-of-range changelist,
                        // which fails the whole file.
                        int i = Convert.ToInt32(cl.Value);
                        outPerf.CL = i;
                        break;
                    }
                }

                // If several exeSize elements exist, the last one wins. A missing value attribute
                // throws a NullReferenceException that fails the file.
                var exeSizes = doc.XPathSelectElements("/debugLocationMetricsList/exeSize");
                foreach (XElement exeSize in exeSizes)
                {
                    //strings are in xml like so:  <exeSize value="35327996"/>
                    string value = exeSize.Attribute("value").ToString();
                    // Attribute.ToString() returns the whole attribute text, value="35327996", so
                    // split[1] is the quoted number, and removing the quotes leaves 35327996 for
                    // ToUInt64.
                    string[] split = value.Split('=');
                    ulong i = Convert.ToUInt64(split[1].Replace("\"", ""));
                    outPerf.ExeSize = i;
                }


                // Note: This is our memory "bucket" data which we're using for "pools" and "slosh"
                bool skipped = false;
                // Buckets are matched in the order of MemBucketNames. While skipped is false,
                // every child is ignored until a name child equals the next expected name; the
                // following gameVirtual, gamePhysical and resourceVirtual children fill the
                // bucket, and resourcePhysical closes it. With names A;B and report buckets A, C,
                // B the result is A then B; with names B;A it is only B, because A never appears
                // after B. The flag, index and current bucket persist across elements and Item
                // results.
                var memoryResults = doc.XPathSelectElements("/debugLocationMetricsList/results/Item/memoryResults");
                int memoryBucketIndex = 0;
                List<MemoryBucket> memoryBuckets = new List<MemoryBucket>();
                MemoryBucket memoryBucket = new MemoryBucket();
                foreach (XElement memoryResult in memoryResults)
                {
                    // Nodes() yields every node and the foreach casts each one to XElement, so a
                    // comment or text node at this level throws InvalidCastException and fails the
                    // file.
                    foreach (XElement element in memoryResult.Nodes())
                    {
                        foreach (XElement child in element.Nodes())
                        {
                            // Once every configured name has a bucket, this break ends the
                            // innermost loop and trips again on the first child of each later
                            // element, so the rest of the section is read but ignored.
                            if (memoryBucketIndex == MemBucketNames.Count())
                                break;
                            if (skipped == false)
                            {
                                // The bucket name value is compared exactly and case-sensitively,
                                // while element names are compared ignoring case.
                                if (String.Equals(child.Name.ToString(), "name", StringComparison.CurrentCultureIgnoreCase) && child.Value == MemBucketNames[memoryBucketIndex])
                                {
                                    skipped = true;
                                    memoryBucket.Name = child.Value;
                                }
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "gameVirtual", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryBucket.GameVirt.Value = GetNodeValueAverage(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "gamePhysical", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryBucket.GamePhys.Value = GetNodeValueAverage(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "resourceVirtual", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryBucket.ResVirt.Value = GetNodeValueAverage(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "resourcePhysical", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // resourcePhysical is the last field of a bucket. Reaching it adds
                                // the bucket even if earlier fields were never seen and kept their
                                // defaults.
                                memoryBucket.ResPhys.Value = GetNodeValueAverage(child);
                                memoryBuckets.Add(memoryBucket);
                                memoryBucketIndex++;

                                //The pools aren't added until a little later in the game.
                                //So break early to avoid parsing errors.
                                if (memoryBucketIndex == MemBucketNames.Count())
                                    break;

                                // A fresh bucket is needed because the one just added is still
                                // referenced by memoryBuckets.
                                memoryBucket = new MemoryBucket();
                                skipped = false;
                                continue;
                            }
                        }
                    }
                }
                outPerf.MemoryBuckets = memoryBuckets;

                // Slosh is read from position 16 of the parsed bucket list. With fewer than 17
                // matched buckets this throws ArgumentOutOfRangeException and the file fails,
                // after MemoryBuckets has already been stored on outPerf.
                outPerf.VirtualSlosh = memoryBuckets[16].ResVirt.Value;
                outPerf.PhysicalSlosh = memoryBuckets[16].ResPhys.Value;

                // Heaps use the same scheme, keyed on idx instead of a name. A heap is opened only
                // when its idx equals the count collected so far, filled by name, used, free,
                // total and peak, and closed by fragmentation. With idx values 0, 1, 3, only heaps
                // 0 and 1 are kept, because 2 never appears and no later heap can match.
                bool heapSkipped = false;
                var memoryHeaps = doc.XPathSelectElements("/debugLocationMetricsList/results/Item/memoryHeapResults");
                int memoryHeapIndex = 0;
                IList<MemoryHeap> memoryHeapStats = new List<MemoryHeap>();
                MemoryHeap memoryHeap = new MemoryHeap();
                foreach (XElement memoryHeapResult in memoryHeaps)
                {
                    foreach (XElement element in memoryHeapResult.Nodes())
                    {
                        foreach (XElement child in element.Nodes())
                        {
                            // Until an idx child matches, every other child is ignored, so a name
                            // listed before idx inside a heap element is lost.
                            if (heapSkipped == false)
                            {
                                if (String.Equals(child.Name.ToString(), "idx", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int i = GetNodeValueInt(child);
                                    if (i == memoryHeapIndex)
                                    {
                                        heapSkipped = true;
                                        memoryHeap.Idx = memoryHeapIndex;
                                    }
                                }
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "name", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryHeap.Name = child.Value;
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "used", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryHeap.Used.Value = GetNodeValue(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "free", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryHeap.Free.Value = GetNodeValue(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "total", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryHeap.Total.Value = GetNodeValue(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "peak", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryHeap.Peak.Value = GetNodeValue(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "fragmentation", StringComparison.CurrentCultureIgnoreCase))
                            {
                                memoryHeap.Frag.Value = GetNodeValue(child);
                                // Fragmentation closes the heap, so the list ends up ordered by
                                // idx; CompareMemHeaps and MemHeapThreshold line up on that
                                // position.
                                memoryHeapStats.Add(memoryHeap);
                                memoryHeapIndex++;
                                memoryHeap = new MemoryHeap();
                                heapSkipped = false;
                                continue;
                            }
                        }
                    }
                }
                outPerf.MemoryHeaps = memoryHeapStats;

                // Streaming modules repeat the heap scheme with moduleId as the key, moduleName
                // and four memory fields, and requiredMemPhys closing each module. ID is set from
                // the running index, which equals the matched moduleId.
                bool moduleSkipped = false;
                var streamingModuleResults = doc.XPathSelectElements("/debugLocationMetricsList/results/Item/streamingModuleResults");
                int streamingModuleIndex = 0;
                IList<StreamingModule> streamingModules = new List<StreamingModule>();
                StreamingModule streamingModule = new StreamingModule();
                foreach (XElement streamingModuleResult in streamingModuleResults)
                {
                    foreach (XElement element in streamingModuleResult.Nodes())
                    {
                        foreach (XElement child in element.Nodes())
                        {
                            if (moduleSkipped == false)
                            {
                                if (String.Equals(child.Name.ToString(), "moduleId", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int i = GetNodeValueInt(child);
                                    if (i == streamingModuleIndex)
                                    {
                                        moduleSkipped = true;
                                        streamingModule.ID = streamingModuleIndex;
                                    }
                                }
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "moduleName", StringComparison.CurrentCultureIgnoreCase))
                            {
                                streamingModule.Name = child.Value;
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "loadedMemVirt", StringComparison.CurrentCultureIgnoreCase))
                            {
                                streamingModule.LoadedMemVirt.Value = GetNodeValue(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "loadedMemPhys", StringComparison.CurrentCultureIgnoreCase))
                            {
                                streamingModule.LoadedMemPhys.Value = GetNodeValue(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "requiredMemVirt", StringComparison.CurrentCultureIgnoreCase))
                            {
                                streamingModule.RequiredMemVirt.Value = GetNodeValue(child);
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "requiredMemPhys", StringComparison.CurrentCultureIgnoreCase))
                            {
                                streamingModule.RequiredMemPhys.Value = GetNodeValue(child);
                                streamingModules.Add(streamingModule);
                                streamingModuleIndex++;
                                streamingModule = new StreamingModule();
                                moduleSkipped = false;
                                continue;
                            }
                        }
                    }
                }
                outPerf.StreamingModules = streamingModules;

                // CPU time bars repeat the scheme keyed on idx, but the matched idx is not stored
                // on the TimeBar. Name and set are kept as text, and min, max, average and std are
                // parsed from value attributes, with std closing each bar.
                bool cpuSkipped = false;
                var cpuResults = doc.XPathSelectElements("/debugLocationMetricsList/results/Item/cpuResults");
                int cpuIndex = 0;
                IList<TimeBar> timeBars = new List<TimeBar>();
                TimeBar timeBar = new TimeBar();
                foreach (XElement cpuResult in cpuResults)
                {
                    foreach (XElement element in cpuResult.Nodes())
                    {
                        foreach (XElement child in element.Nodes())
                        {
                            if (cpuSkipped == false)
                            {
                                if (String.Equals(child.Name.ToString(), "idx", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    int i = GetNodeValueInt(child);
                                    if (i == cpuIndex)
                                    {
                                        cpuSkipped = true;
                                    }
                                }
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "name", StringComparison.CurrentCultureIgnoreCase))
                            {
                                timeBar.Name = child.Value;
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "set", StringComparison.CurrentCultureIgnoreCase))
                            {
                                timeBar.SetName = child.Value;
                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "min", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // As with exeSize, value="1.5" splits to the quoted 1.5, which
                                // Convert.ToSingle parses with the current culture.
                                string value = child.Attribute("value").ToString();
                                string[] split = value.Split('=');
                                timeBar.TimeBarValues.Min.Value = Convert.ToSingle(split[1].Replace("\"", ""));

                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "max", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string value = child.Attribute("value").ToString();
                                string[] split = value.Split('=');
                                timeBar.TimeBarValues.Max.Value = Convert.ToSingle(split[1].Replace("\"", ""));

                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "average", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string value = child.Attribute("value").ToString();
                                string[] split = value.Split('=');
                                timeBar.TimeBarValues.Average.Value = Convert.ToSingle(split[1].Replace("\"", ""));

                                continue;
                            }
                            else if (String.Equals(child.Name.ToString(), "std", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string value = child.Attribute("value").ToString();
                                string[] split = value.Split('=');
                                timeBar.TimeBarValues.Std.Value = Convert.ToSingle(split[1].Replace("\"", ""));
                                // Std must come last in each bar, because it adds the bar and
                                // restarts the search for the next idx.
                                timeBars.Add(timeBar);
                                cpuIndex++;
                                timeBar = new TimeBar();
                                cpuSkipped = false;
                                continue;
                            }
                        }
                    }
                }
                outPerf.TimeBars = timeBars;

                //have to do this outside the loop because the current structure of CIS using ProcessFile doesn't
                //actually match what the xml looks like.  sigh
                //(And, the above ones should be the same as well, but aren't.  Oh well)
                var fpsResults = doc.XPathSelectElements("/debugLocationMetricsList/results/Item/fpsResult");
                // Unlike the sections above, FPS values are written straight into
                // outPerf.PerfResults.FPS, each child of fpsResult selected by its name. If
                // several Item results exist, the last one's values remain.
                foreach (XElement fpsResult in fpsResults)
                {
                    foreach (XElement element in fpsResult.Nodes())
                    {
                        // The value attribute is read before the name is checked. Any child
                        // without one throws and fails the file, even if its name is unrecognised,
                        // and children with other names are parsed and then ignored.
                        string value = element.Attribute("value").ToString();
                        string[] split = value.Split('=');
                        float f = Convert.ToSingle(split[1].Replace("\"", ""));

                        if (String.Equals(element.Name.ToString(), "min", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.FPS.Min.Value = f;
                            continue;
                        }
                        else if (String.Equals(element.Name.ToString(), "max", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.FPS.Max.Value = f;
                            continue;
                        }
                        else if (String.Equals(element.Name.ToString(), "average", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.FPS.Average.Value = f;
                            continue;
                        }
                        else if (String.Equals(element.Name.ToString(), "std", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.FPS.Std.Value = f;
                            continue;
                        }
                    }
                }

                //have to do this outside the loop because the current structure of CIS using ProcessFile doesn't
                //actually match what the xml looks like.  sigh
                //(And, the above ones should be the same as well, but aren't.  Oh well)
                var msPFResults = doc.XPathSelectElements("/debugLocationMetricsList/results/Item/msPFResult");
                // Frame-time statistics follow the FPS pattern into PerfResults.MSPFrame, with the
                // same last-wins and missing-attribute behaviour.
                foreach (XElement msPFResult in msPFResults)
                {
                    foreach (XElement element in msPFResult.Nodes())
                    {
                        string value = element.Attribute("value").ToString();
                        string[] split = value.Split('=');
                        float f = Convert.ToSingle(split[1].Replace("\"", ""));

                        if (String.Equals(element.Name.ToString(), "min", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.MSPFrame.Min.Value = f;
                            continue;
                        }
                        else if (String.Equals(element.Name.ToString(), "max", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.MSPFrame.Max.Value = f;
                            continue;
                        }
                        else if (String.Equals(element.Name.ToString(), "average", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.MSPFrame.Average.Value = f;
                            continue;
                        }
                        else if (String.Equals(element.Name.ToString(), "std", StringComparison.CurrentCultureIgnoreCase))
                        {
                            outPerf.PerfResults.MSPFrame.Std.Value = f;
                            continue;
                        }
                    }
                }

                //Hack since it isn't able to be gathered currently, but we'll want platform.
                outPerf.Platform = Platform;

                // An absent heap, module, CPU, FPS or frame-time section leaves an empty list or
                // untouched fields without failing, while too few memory buckets fails at the
                // slosh read.
                return true;
            }
            catch (Exception e)
            {
                // Logged as a plain message, not an error; the caller sees only the false return.
                Log.MessageCtx(LOG_CTXMM, "Exception in ProcessFile:{0}", e.ToString());
                return false;
            }
        }
        #endregion

        #region Overriden Methods
        /// <summary>
        /// Returns the sum of the per-metric comparison results. The existing metrics, the new
        /// metrics and Thresholds must all be PerfMetrics, because each as cast gives null
        /// otherwise and the first dereference throws.
        /// </summary>
        protected override int CompareMetrics(IPerfMetrics existingPerf, IPerfMetrics newPerf, string locationName)
        {
            PerfMetrics perfExisting = existingPerf as PerfMetrics;
            PerfMetrics perfNew = newPerf as PerfMetrics;
            PerfMetrics threshold = Thresholds as PerfMetrics;

            int score = 0;
            Log.MessageCtx(LOG_CTXMM, "CompareMetrics {1} for {0}", locationName, perfExisting.PerfResults.FPS.Average.Value);

            // An existing average FPS of exactly 0.0 returns NEWBASELEVEL (100) at once, before
            // anything is appended to Body, so no comparison runs and no section is written for
            // this location.
            if (perfExisting.PerfResults.FPS.Average.Value == 0.0f)
            {
                //A zero score will assign this as the new baseline.
                score = NEWBASELEVEL;
                Log.MessageCtx(LOG_CTXMM, "Establishing a new baseline for {0}", locationName);
                return score;
            }

            //******** reported metrics
            Body.Append("========= " + locationName + " ========\n");
            // FPS is the only comparison passed true as its last argument; frame time, exe size
            // and every heap, bucket and module comparison pass false. Each result is added
            // unweighted to score.
            score += CompareMetric(perfExisting.PerfResults.FPS.Average.Value, perfNew.PerfResults.FPS.Average.Value, threshold.PerfResults.FPS.Average.Value, "FPS", "", true);
            score += CompareMetric(perfExisting.PerfResults.MSPFrame.Average.Value, perfNew.PerfResults.MSPFrame.Average.Value, threshold.PerfResults.MSPFrame.Average.Value, "MS", "", false);
            score += CompareMetric64(perfExisting.ExeSize, perfNew.ExeSize, threshold.ExeSize, "exeSize", "", false);

            // Heaps, buckets and modules are scored in that order, and their partial scores are
            // added to the total.
            score += CompareMemHeaps(perfExisting, perfNew);

            //append features and debug pools
            score += CompareMemBuckets(perfExisting, perfNew);

            //at this point, we also want to score the streaming modules.
            score += CompareStreamingModules(perfExisting, perfNew);

            // Written only when the summed score is exactly 0, and it reports the new report's
            // averages.
            if (score == 0)
            {
                String bodyField = String.Format("No large changes detected.  Average FPS:{0} MS:{1}", perfNew.PerfResults.FPS.Average.Value, perfNew.PerfResults.MSPFrame.Average.Value);
                Body.Append(bodyField);
            }
            Body.Append("\n\n");
            return score;
        }

        /// <summary>
        /// Pairs heaps by list position, not by name, so both reports must list heaps in the same
        /// idx order. A heap is skipped when the new report or MemHeapThreshold has no entry at
        /// that position, and nothing is scored when no heap thresholds were configured. Only Used,
        /// Total and Fragmentation are compared, each against its own threshold, and the existing
        /// heap's name labels the result.
        /// </summary>
        private int CompareMemHeaps(PerfMetrics existingPerf, PerfMetrics newPerf)
        {
            int score = 0;

            for (int i = 0; i < existingPerf.MemoryHeaps.Count(); i++)
            {
                if (i >= newPerf.MemoryHeaps.Count())
                    continue;
                if (MemHeapThreshold == null || i >= MemHeapThreshold.Count())
                    continue;

                // Score memory heaps
                score += CompareMetric64(existingPerf.MemoryHeaps.ElementAt(i).Used, newPerf.MemoryHeaps.ElementAt(i).Used, MemHeapThreshold.ElementAt(i).Used.Value, existingPerf.MemoryHeaps.ElementAt(i).Name, "Used", false);
                score += CompareMetric64(existingPerf.MemoryHeaps.ElementAt(i).Total, newPerf.MemoryHeaps.ElementAt(i).Total, MemHeapThreshold.ElementAt(i).Total.Value, existingPerf.MemoryHeaps.ElementAt(i).Name, "Total", false);
                score += CompareMetric64(existingPerf.MemoryHeaps.ElementAt(i).Frag, newPerf.MemoryHeaps.ElementAt(i).Frag, MemHeapThreshold.ElementAt(i).Frag.Value, existingPerf.MemoryHeaps.ElementAt(i).Name, "Fragmentation", false);
            }
            return score;
        }
        /// <summary>
        /// Every bucket except slosh is compared position by position on all four size fields
        /// against the one MemBucketThreshold. The slosh bucket, found by a case-insensitive name
        /// match, is instead graded on the VirtualSlosh and PhysicalSlosh values and their
        /// thresholds.
        /// </summary>
        private int CompareMemBuckets(PerfMetrics existingPerf, PerfMetrics newPerf)
        {
            PerfMetrics threshold = Thresholds as PerfMetrics;
            int score = 0;

            for (int i = 0; i < existingPerf.MemoryBuckets.Count(); i++)
            {
                //grade slosh against its own thresholds
                if (String.Equals(existingPerf.MemoryBuckets.ElementAt(i).Name, "slosh", StringComparison.CurrentCultureIgnoreCase))
                {
                    //except durango doesn't have one.
                    if (Platform == LORVIVIO.Platform.Platform.XboxOne)
                        continue;
                    // These use the scalar slosh values rather than the bucket at i, so this
                    // branch runs before the bounds check on the new bucket list.
                    score += CompareMetric64(existingPerf.VirtualSlosh, newPerf.VirtualSlosh, threshold.VirtualSlosh, existingPerf.MemoryBuckets.ElementAt(i).Name, "virt", false);
                    score += CompareMetric64(existingPerf.PhysicalSlosh, newPerf.PhysicalSlosh, threshold.PhysicalSlosh, existingPerf.MemoryBuckets.ElementAt(i).Name, "phys", false);
                    continue;
                }

                //our currently configured bucket names may change over time, so we don't want to crash if we don't find the one we want.
                if (i >= newPerf.MemoryBuckets.Count())
                    continue;

                //******** MemoryBucket Checks
                score += CompareMetric64(existingPerf.MemoryBuckets.ElementAt(i).GamePhys, newPerf.MemoryBuckets.ElementAt(i).GamePhys, MemBucketThreshold, existingPerf.MemoryBuckets.ElementAt(i).Name, "gamePhys", false);
                // The same MemBucketThreshold is used for all four fields of every bucket, and it
                // stays 0 when Mem Bucket Threshold was not configured.
                score += CompareMetric64(existingPerf.MemoryBuckets.ElementAt(i).GameVirt, newPerf.MemoryBuckets.ElementAt(i).GameVirt, MemBucketThreshold, existingPerf.MemoryBuckets.ElementAt(i).Name, "gameVirt", false);
                score += CompareMetric64(existingPerf.MemoryBuckets.ElementAt(i).ResPhys, newPerf.MemoryBuckets.ElementAt(i).ResPhys, MemBucketThreshold, existingPerf.MemoryBuckets.ElementAt(i).Name, "resPhys", false);
                score += CompareMetric64(existingPerf.MemoryBuckets.ElementAt(i).ResVirt, newPerf.MemoryBuckets.ElementAt(i).ResVirt, MemBucketThreshold, existingPerf.MemoryBuckets.ElementAt(i).Name, "resVirt", false);
            }

            return score;
        }

        /// <summary>
        /// Uses the same positional scheme as CompareMemHeaps but scores all four memory fields of
        /// each module. Modules are paired by position, which ProcessFile ties to moduleId, and
        /// entry i of StreamingModuleThreshold supplies the four thresholds for module i.
        /// </summary>
        private int CompareStreamingModules(PerfMetrics existingPerf, PerfMetrics newPerf)
        {
            int score = 0;

            for (int i = 0; i < existingPerf.StreamingModules.Count(); i++)
            {
                if (i >= newPerf.StreamingModules.Count())
                    continue;
                if (StreamingModuleThreshold == null || i >= StreamingModuleThreshold.Count())
                    continue;

                // Score streaming modules
                score += CompareMetric64(existingPerf.StreamingModules.ElementAt(i).LoadedMemVirt, newPerf.StreamingModules.ElementAt(i).LoadedMemVirt, StreamingModuleThreshold.ElementAt(i).LoadedMemVirt.Value, existingPerf.StreamingModules.ElementAt(i).Name, "LoadedMemVirt", false);
                score += CompareMetric64(existingPerf.StreamingModules.ElementAt(i).LoadedMemPhys, newPerf.StreamingModules.ElementAt(i).LoadedMemPhys, StreamingModuleThreshold.ElementAt(i).LoadedMemPhys.Value, existingPerf.StreamingModules.ElementAt(i).Name, "LoadedMemPhys", false);
                score += CompareMetric64(existingPerf.StreamingModules.ElementAt(i).RequiredMemVirt, newPerf.StreamingModules.ElementAt(i).RequiredMemVirt, StreamingModuleThreshold.ElementAt(i).RequiredMemVirt.Value, existingPerf.StreamingModules.ElementAt(i).Name, "RequiredMemVirt", false);
                score += CompareMetric64(existingPerf.StreamingModules.ElementAt(i).RequiredMemPhys, newPerf.StreamingModules.ElementAt(i).RequiredMemPhys, StreamingModuleThreshold.ElementAt(i).RequiredMemPhys.Value, existingPerf.StreamingModules.ElementAt(i).Name, "RequiredMemPhys", false);
            }
            return score;
        }

        #endregion
    } // MetricMonitor
} // LORVIVIO.Pipeline.Automation.ClientWorker.Jobs
