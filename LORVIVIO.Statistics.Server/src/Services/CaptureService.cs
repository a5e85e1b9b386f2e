/*
 * Runs a WCF web service that stores uploaded game performance captures and answers queries over
 * them through NHibernate criteria. Each public contract passes a lambda to ExecuteCommand or
 * ExecuteReadOnlyCommand, which hands in the repository locator that every command and helper then
 * uses for lookups, saves and deletes. An upload goes from a TestSession through resolving the
 * build, platform, level and build config, deleting any capture stored under the same key, and
 * per-zone Process* helpers that turn each kind of result into rows, before a single save of the
 * new session. Zone, thread, CPU, memory and streaming names are kept as name/hash rows that are
 * created on first use and later addressed by hash. The queries list changelists, builds and
 * zones, gather a zone's history over earlier changelists or builds, or aggregate the sessions of
 * an automated test into metric lists and summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Web;
using System.Net;
using AutoMapper;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Data;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.Captures;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Platform;
using LORVIVIO.ManagedRage;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.Vertica;
using NHibernate.Criterion;
using NHibernate;
using System.ServiceModel;
using LORVIVIO.Model.Statistics;
using LORVIVIO.Model.Statistics.Captures.Historical;
using NHibernate.Transform;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// One instance serves every call and calls may run in parallel, so nothing per-call is kept in
    /// fields; all state travels through the locator passed to each command.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CaptureService : ServiceBase, ICaptureService
    {
        #region Constructors

        /// <summary>
        /// Passes the server to ServiceBase; this class sets up nothing else, so any per-call data
        /// lives only in the locator and locals of each command.
        /// </summary>
        public CaptureService(IServer server)
            : base(server)
        {
        }

        #endregion // Constructors

        #region ServiceContracts

        public NameHashDto CreateZone(string zoneName)
        {
            // The lambda runs with the locator supplied for this call. Every Create* contract
            // below follows the same pattern and differs only in the entity type given to
            // CreateNameHashCommand, so a repeated name always returns the existing row.
            return ExecuteCommand(locator => CreateNameHashCommand<CaptureZone>(locator, zoneName), false);
        }

        public NameHashDto CreateCpuSet(string setName)
        {
            // CPU set rows created here are the same rows ProcessCpuResults reuses when an upload
            // names that set, so registering a set first and uploading it later share one entry.
            return ExecuteCommand(locator => CreateNameHashCommand<CaptureCpuSet>(locator, setName), false);
        }

        public NameHashDto CreateCpuMetric(string metricName)
        {
            // CPU metric rows are looked up by name in the same way when ProcessCpuResults stores
            // a CPU stat, so this call and a later upload point at one row.
            return ExecuteCommand(locator => CreateNameHashCommand<CaptureCpuMetric>(locator, metricName), false);
        }

        public NameHashDto CreateThreadName(string name)
        {
            // Thread names created here are the rows ProcessThreadResults reuses when a capture
            // names that thread, and the hash stored with them is what clients later use to
            // address them.
            return ExecuteCommand(locator => CreateNameHashCommand<CaptureThreadName>(locator, name), false);
        }

        public NameHashDto CreateMemoryBucket(string bucketName)
        {
            // Memory bucket rows are shared with ProcessMemoryResults, which resolves each
            // uploaded memory stat's bucket by the same name lookup.
            return ExecuteCommand(locator => CreateNameHashCommand<CaptureMemoryBucketName>(locator, bucketName), false);
        }

        public NameHashDto CreateStreamingMemoryModule(string moduleName)
        {
            // Module rows are shared with ProcessStreamingMemoryResults, which resolves one module
            // row per uploaded streaming memory result.
            return ExecuteCommand(locator => CreateNameHashCommand<CaptureStreamingMemoryModuleName>(locator, moduleName), false);
        }

        public NameHashDto CreateStreamingMemoryCategory(string categoryName)
        {
            // Category rows are shared with ProcessStreamingMemoryResults, which resolves one
            // category row for each key in a module's category dictionary.
            return ExecuteCommand(locator => CreateNameHashCommand<CaptureStreamingMemoryCategoryName>(locator, categoryName), false);
        }

        /// <summary>
        /// Shared by the Create* contracts: calling twice with one name returns the stored entry
        /// instead of adding a second.
        /// </summary>
        private NameHashDto CreateNameHashCommand<T>(IRepositoryLocator locator, string name)
            where T : NameHashBase, new()
        {
            // Either the stored row with exactly this name or a newly saved one whose hash was
            // computed from the name; on both paths the returned entity has Name and Hash filled
            // in.
            T captureName = GetOrCreateNameHash<T>(locator, name);
            // The DTO holds only what the AutoMapper configuration for T to NameHashDto copies, so
            // the mapping configuration decides which fields reach the client.
            return Mapper.Map<T, NameHashDto>(captureName);
        }

        public void CreateChangelistStats(string changelistNumber, TestSession session)
        {
            // uint.Parse throws for text that is not a plain non-negative number or exceeds
            // 4294967295, before the command starts.
            ExecuteCommand(locator => CreateChangelistStatsCommand(locator, uint.Parse(changelistNumber), session), false);
        }

        public void CreatePerfStats(TestSession session)
        {
            // Nothing is parsed here, so the session is stored under its build, platform, level
            // and build config alone, with no changelist.
            ExecuteCommand(locator => CreatePerfStatsCommand(locator, session), false);
        }

        public IEnumerable<uint> RetrieveChangelists()
        {
            // Returns changelist numbers from the highest down, with no PerfStats sessions among
            // them.
            return ExecuteCommand(locator => RetrieveChangelistsCommand(locator), false);
        }

        public IEnumerable<string> RetrievePerfstatBuilds()
        {
            // Lists only builds that have at least one PerfStats session; builds with only
            // changelist captures are left out.
            return ExecuteCommand(locator => RetrievePerfstatBuildsCommand(locator), false);
        }

        public uint RetrieveLatestChangelistNumber()
        {
            // Returns 0 when no changelist capture exists, so a caller cannot tell a stored
            // changelist 0 apart from an empty store.
            return ExecuteCommand(locator => RetrieveLatestChangelistNumberCommand(locator), false);
        }

        public NameHashDtos RetrieveChangelistZones(string changelistNumber)
        {
            // A non-numeric changelist throws from uint.Parse before the command runs, while a
            // valid number with no sessions reaches the command and becomes a 400 fault there.
            return ExecuteCommand(locator => RetrieveChangelistZonesCommand(locator, uint.Parse(changelistNumber)), false);
        }

        public HistoricalZoneResults RetrieveHistoricalResultsForZone(string changelistNumber, 
            string zoneIdentifier, uint maxResults)
        {
            // Both the changelist and the zone hash arrive as decimal text and are parsed the same
            // way.
            return ExecuteCommand(locator => 
                RetrieveHistoricalResultsForZoneCommand(locator, uint.Parse(changelistNumber), uint.Parse(zoneIdentifier), maxResults), false);
        }

        /// <summary>
        /// The build number stays text because PerfStats queries match on the build identifier, not
        /// on a changelist.
        /// </summary>
        public NameHashDtos RetrievePerfStatZones(string buildNumber)
        {
            return ExecuteCommand(locator => RetrievePerfStatBuildZonesCommand(locator, buildNumber), false);
        }

        public HistoricalZoneResults RetrievePerfStatHistoricalResultsForZone(
            string buildNumber, string zoneIdentifier, uint maxResults)
        {
            // Only the zone hash is parsed; the build identifier is compared as text, so no text
            // for it can fail at this point.
            return ExecuteCommand(
                locator => RetrievePerfStatHistoricalResultsForZoneCommand(locator, buildNumber,
                    uint.Parse(zoneIdentifier), maxResults), false);
        }

        public List<string> RetrieveAutomatedTestPerformanceMetrics(string automatedTestNumber,
            string buildIdentifier, string platformIdentifier, uint levelIdentifier)
        {
            // Read-only command: it only queries sessions and never creates builds, levels or
            // names.
            return ExecuteReadOnlyCommand(locator =>
                RetrieveAutomatedTestPerformanceMetricsCommand(locator, uint.Parse(automatedTestNumber), buildIdentifier,
                    PlatformUtils.PlatformFromString(platformIdentifier), levelIdentifier));
        }

        public TestSessionSummary RetreieveAutomatedTestPerformanceSummary(string automatedTestNumber, string buildIdentifier,
            string platformIdentifier, uint levelIdentifier)
        {
            // Takes the same inputs as the metrics contract; the level arrives as its numeric
            // identifier and is turned back into text for the lookup.
            return ExecuteReadOnlyCommand(locator =>
                RetreieveAutomatedTestPerformanceSummaryCommand(locator, uint.Parse(automatedTestNumber), buildIdentifier,
                    PlatformUtils.PlatformFromString(platformIdentifier), levelIdentifier));
        }
        #endregion // ServiceContracts

        #region Command Handlers

        /// <summary>
        /// Replaces the stored capture that has the same build, platform, level, build config and
        /// changelist with the uploaded session. The order of steps matters: the build and name
        /// rows are saved as they are found, the old session is deleted, and all result rows are
        /// attached to the new session object before the single save of the session at the end, so
        /// every row points at the session saved in the same command.
        /// </summary>
        private void CreateChangelistStatsCommand(IRepositoryLocator locator, uint changelistNumber, TestSession session)
        {
            // Get or create the game build instance.
            Build build = GetAssetByIdentifier<Build>(locator, session.Build, false);
            // A build that is not yet stored is created on first upload and saved before the
            // session references it.
            if (build == null)
            {
                build = new Build();
                build.Identifier = session.Build;
                // Saved before use so that the key lookup and the new session below both reference
                // a stored build row.
                locator.Save<Build>(build);
            }

            // Get the reference for the platform.
            EnumReference<LORVIVIO.Platform.Platform> platform =
                this.GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, 
                    LORVIVIO.Platform.PlatformUtils.PlatformFromString(session.Platform));

            // Get the level instance.
            Level level = this.GetAssetByIdentifier<Level>(locator,
                StringHashUtil.atStringHash(session.LevelName, 0u).ToString(), true);

            // Get the reference for the build config.
            EnumReference<BuildConfig> buildConfig =
                this.GetEnumReferenceByValue<BuildConfig>(locator,
                    LORVIVIO.Statistics.Common.BuildConfigUtils.ParseFromRuntimeString(session.BuildConfig));

            // Delete any existing captures that match the critieria
            CaptureSession existingCapture =
                GetExistingCaptureSession(locator, build, platform, level, buildConfig, changelistNumber);
            // Only the first match is removed; the save below then makes the new capture the one
            // stored for this build, platform, level, build config and changelist.
            if (existingCapture != null)
            {
                locator.Delete<CaptureSession>(existingCapture);
            }
            
            // Create the new database capture session
            CaptureSession dbSession = new CaptureSession();
            // These are the same key fields GetExistingCaptureSession matches on, so a later
            // upload with equal values finds and replaces this session.
            dbSession.Build = build;
            dbSession.Platform = platform;
            dbSession.Level = level;
            dbSession.BuildConfig = buildConfig;
            // The timestamp comes from the upload itself, not from the server clock.
            dbSession.Timestamp = session.Timestamp;
            // Setting the changelist is what makes this session visible to RetrieveChangelists,
            // the latest changelist query and the changelist history; the PerfStats upload leaves
            // it unset.
            dbSession.ChangelistNumber = changelistNumber;
            
            // Initialise all of the stat collections
            dbSession.CpuResults = new List<CaptureCpuResult>();
            dbSession.DrawListResults = new List<CaptureDrawListResult>();
            dbSession.FpsResults = new List<CaptureFpsResult>();
            dbSession.FrametimeResults = new List<CaptureFrametimeResult>();
            dbSession.GpuResults = new List<CaptureGpuResult>();
            dbSession.MemoryResults = new List<CaptureMemoryResult>();
            dbSession.PedAndVehicleResults = new List<CapturePedAndVehicleResult>();
            dbSession.ScriptMemoryResults = new List<CaptureScriptMemoryResult>();
            dbSession.StreamingMemoryResults = new List<CaptureStreamingMemoryResult>();
            dbSession.ThreadResults = new List<CaptureThreadResult>();
            
            // Each TestResults entry is one zone; Fps, Frametime, ped/vehicle and script memory
            // give one row per zone, the other kinds give zero or more.
            foreach (TestResults results in session.TestResults)
            {
                // Zones are created on demand, so an unseen zone name is stored as a new zone.
                CaptureZone zone = this.GetOrCreateNameHash<CaptureZone>(locator, results.Name);
                
                // Cpu Stats
                dbSession.CpuResults.AddRange(ProcessCpuResults(locator, dbSession, zone, results.CpuResults));

                // Draw List Stats
                dbSession.DrawListResults.AddRange(ProcessDrawListResults(locator, dbSession, zone, results.DrawListResults));
                
                // Fps Stats
                dbSession.FpsResults.Add(ProcessFpsResult(locator, dbSession, zone, results.FpsResult));

                // Frametime Stats
                dbSession.FrametimeResults.Add(ProcessFrametimeResult(locator, dbSession, zone, results.FrametimeResult));

                // Gpu Stats
                dbSession.GpuResults.AddRange(ProcessGpuResults(locator, dbSession, zone, results.GpuResults));

                // Memory Stats
                dbSession.MemoryResults.AddRange(ProcessMemoryResults(locator, dbSession, zone, results.MemoryResults));

                // Ped and Vehicle Stats
                dbSession.PedAndVehicleResults.Add(ProcessPedAndVehicleResults(locator, dbSession, zone, results.PedAndVehicleResult));

                // Script Memory Stats
                dbSession.ScriptMemoryResults.Add(ProcessScriptMemoryResult(locator, dbSession, zone, results.ScriptMemResult));

                // Streaming Memory Stats
                dbSession.StreamingMemoryResults.AddRange(ProcessStreamingMemoryResults(locator, dbSession, zone, results.StreamingMemoryResults));

                // Thread stats
                dbSession.ThreadResults.AddRange(ProcessThreadResults(locator, dbSession, zone, results.ThreadResults));
            }
            
            // Save the database session to the database.
            locator.Save<CaptureSession>(dbSession);
        }

        /// <summary>
        /// Same flow as the changelist variant, but flags the session as PerfStats and leaves
        /// ChangelistNumber unset, which keeps these sessions out of every changelist query.
        /// </summary>
        private void CreatePerfStatsCommand(IRepositoryLocator locator, TestSession session)
        {
            // Get or create the game build instance.
            Build build = GetAssetByIdentifier<Build>(locator, session.Build, false);
            // Same build handling as the changelist upload, so a changelist capture and a
            // PerfStats capture of one build share this Build row.
            if (build == null)
            {
                build = new Build();
                build.Identifier = session.Build;
                locator.Save<Build>(build);
            }

            // Get the reference for the platform.
            EnumReference<LORVIVIO.Platform.Platform> platform =
                this.GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, 
                    LORVIVIO.Platform.PlatformUtils.PlatformFromString(session.Platform));

            // Get the level instance.
            Level level = this.GetAssetByIdentifier<Level>(locator,
                StringHashUtil.atStringHash(session.LevelName, 0u).ToString(), true);

            // Get the reference for the build config.
            EnumReference<BuildConfig> buildConfig =
                this.GetEnumReferenceByValue<BuildConfig>(locator,
                    LORVIVIO.Statistics.Common.BuildConfigUtils.ParseFromRuntimeString(session.BuildConfig));

            // Delete any existing captures that match the critieria
            CaptureSession existingCapture = GetExistingPerfStatsCaptureSession(locator, build, platform, level, buildConfig);
            // The replacement key here omits the changelist, so each build, platform, level and
            // build config keeps at most one PerfStats capture.
            if (existingCapture != null)
            {
                locator.Delete(existingCapture);
            }

            // Create the new database capture session
            CaptureSession dbSession = new CaptureSession();
            // Every PerfStats query and GetExistingPerfStatsCaptureSession filter on this flag; a
            // session stored without it would never be listed, queried or replaced by the
            // PerfStats paths.
            dbSession.PerfStats = true;
            dbSession.Build = build;
            dbSession.Platform = platform;
            dbSession.Level = level;
            dbSession.BuildConfig = buildConfig;
            // ChangelistNumber is nullable (it is read with .Value elsewhere) and stays null here,
            // which is what the changelist queries test for.
            dbSession.Timestamp = session.Timestamp;

            // Initialise all of the stat collections
            dbSession.CpuResults = new List<CaptureCpuResult>();
            dbSession.DrawListResults = new List<CaptureDrawListResult>();
            dbSession.FpsResults = new List<CaptureFpsResult>();
            dbSession.FrametimeResults = new List<CaptureFrametimeResult>();
            dbSession.GpuResults = new List<CaptureGpuResult>();
            dbSession.MemoryResults = new List<CaptureMemoryResult>();
            dbSession.PedAndVehicleResults = new List<CapturePedAndVehicleResult>();
            dbSession.ScriptMemoryResults = new List<CaptureScriptMemoryResult>();
            dbSession.StreamingMemoryResults = new List<CaptureStreamingMemoryResult>();
            dbSession.ThreadResults = new List<CaptureThreadResult>();

            // The Process* helpers that return sequences are iterators, so their draw-list lookups
            // and name saves run only when AddRange enumerates them, which happens here inside the
            // loop and before the session save.
            foreach (TestResults results in session.TestResults)
            {
                // Zones are looked up by name alone, so changelist and PerfStats sessions that use
                // one zone name share the same zone row.
                CaptureZone zone = this.GetOrCreateNameHash<CaptureZone>(locator, results.Name);

                // Cpu Stats
                dbSession.CpuResults.AddRange(ProcessCpuResults(locator, dbSession, zone, results.CpuResults));

                // Draw List Stats
                dbSession.DrawListResults.AddRange(ProcessDrawListResults(locator, dbSession, zone, results.DrawListResults));
                
                // Fps Stats
                dbSession.FpsResults.Add(ProcessFpsResult(locator, dbSession, zone, results.FpsResult));

                // Frametime Stats
                dbSession.FrametimeResults.Add(ProcessFrametimeResult(locator, dbSession, zone, results.FrametimeResult));

                // Gpu Stats
                dbSession.GpuResults.AddRange(ProcessGpuResults(locator, dbSession, zone, results.GpuResults));

                // Memory Stats
                dbSession.MemoryResults.AddRange(ProcessMemoryResults(locator, dbSession, zone, results.MemoryResults));

                // Ped and Vehicle Stats
                dbSession.PedAndVehicleResults.Add(ProcessPedAndVehicleResults(locator, dbSession, zone, results.PedAndVehicleResult));

                // Script Memory Stats
                dbSession.ScriptMemoryResults.Add(ProcessScriptMemoryResult(locator, dbSession, zone, results.ScriptMemResult));

                // Streaming Memory Stats
                dbSession.StreamingMemoryResults.AddRange(ProcessStreamingMemoryResults(locator, dbSession, zone, results.StreamingMemoryResults));

                // Thread stats
                dbSession.ThreadResults.AddRange(ProcessThreadResults(locator, dbSession, zone, results.ThreadResults));
            }

            // Save the database session to the database.
            locator.Save(dbSession);
        }

        private IEnumerable<uint> RetrieveChangelistsCommand(IRepositoryLocator locator)
        {
            // PerfStats sessions have no changelist, so the null test keeps them out; Distinct
            // collapses sessions sharing one changelist, e.g. 1200 stored for two platforms yields
            // 1200 once.
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.IsNotNull("ChangelistNumber"))
                .SetProjection(Projections.ProjectionList().Add(Projections.Distinct(Projections.Property("ChangelistNumber"))))
                .AddOrder(Order.Desc("ChangelistNumber"));

            // Passing uint as the second type argument returns the projected values, here the
            // distinct changelist numbers, instead of whole sessions.
            return locator.FindAll<CaptureSession, uint>(criteria);
        }

        private IEnumerable<string> RetrievePerfstatBuildsCommand(IRepositoryLocator locator)
        {
            // Build identifiers are strings, so this ordering is lexical, not numeric: descending
            // gives "9" before "10", and "10" sorts below "9".
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.IsNotNull("Build"))
                .CreateAlias("Build", "b")
                .SetProjection(Projections.ProjectionList().Add(Projections.Distinct(Projections.Property("b.Identifier"))))
                .Add(Restrictions.Eq("PerfStats", true))
                .AddOrder(Order.Desc("b.Identifier"));

            // Each build appears once even when it has PerfStats sessions on several platforms,
            // levels or build configs.
            return locator.FindAll<CaptureSession, string>(criteria);
        }

        private uint RetrieveLatestChangelistNumberCommand(IRepositoryLocator locator)
        {
            // The criteria are built step by step instead of fluently; the null test here has the
            // same role as in RetrieveChangelistsCommand.
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>();
            criteria.Add(Restrictions.IsNotNull("ChangelistNumber"));
            // Highest changelist wins; with no changelist sessions stored the caller gets 0.
            CaptureSession session = locator.FindFirst<CaptureSession>(criteria, Order.Desc("ChangelistNumber"));

            if (session == null)
            {
                return 0;
            }

            // Value cannot be null here because the criteria excluded null changelists.
            return session.ChangelistNumber.Value;
        }

        private NameHashDtos RetrieveChangelistZonesCommand(IRepositoryLocator locator, uint changelist)
        {
            // Throws a 400 fault when no session has this changelist, before the zone query runs.
            CaptureSession captureSession = this.GetCaptureSessionByChangelist(locator, changelist);
            // Loads every session with the changelist, not just the one fetched for validation, so
            // zones from all platforms, levels and build configs at that changelist are listed
            // together.
            IList<CaptureSession> captureSessions = locator.FindAll<CaptureSession>(DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.Eq("ChangelistNumber", changelist)));

            // The query runs over the result base type, so zones from every kind of result in the
            // sessions are gathered, grouped so each zone appears once per result table.
            DetachedCriteria criteria = DetachedCriteria.For<CaptureResultBase>()
                .Add(Restrictions.In("Session", captureSessions.ToArray()))
                .SetProjection(Projections.ProjectionList().Add(Projections.GroupProperty("Zone")));

            IList<CaptureZone> matched = locator.FindAll<CaptureSession, CaptureZone>(criteria);

            NameHashDtos zones = new NameHashDtos();
            foreach (CaptureZone zone in matched)
            {
                NameHashDto dto = new NameHashDto(zone.Name);
                // A second guard against repeats, resting on NameHashDto equality, since grouping
                // happens per underlying result table.
                if (!zones.Items.Contains(dto))
                {
                    zones.Items.Add(dto);
                }
            }

            // Zones keep the order the query returned them in; no sorting is applied.
            return zones;
        }

        /// <summary>
        /// Builds a zone's trend over the newest changelists at or below the given one. maxResults
        /// limits sessions, not data points: with maxResults 3 and sessions at changelists 120,
        /// 110, 110 and 100, the session at 120 and both at 110 are read, and each of them may add
        /// several CPU, GPU or thread entries.
        /// </summary>
        private HistoricalZoneResults RetrieveHistoricalResultsForZoneCommand(IRepositoryLocator locator,
            uint changelist, uint zoneHash, uint maxResults)
        {
            // Get the zone with the desired hash from the database
            CaptureZone zone = this.GetNameHashByHash<CaptureZone>(locator, zoneHash);

            // No filter on build, platform, level or build config, so several sessions can share
            // one changelist and each contributes its own entries to the trend.
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.Le("ChangelistNumber", changelist))
                .Add(Restrictions.IsNotNull("ChangelistNumber"));
            // In the default unchecked context the (int) cast turns a maxResults above 2147483647
            // negative, for example 4294967295 becomes -1.
            IList<CaptureSession> matchedSessions =
                locator.FindAll<CaptureSession>(criteria, 0, (int)maxResults, Order.Desc("ChangelistNumber"));

            // The results are labelled with the zone's stored name; an unknown hash has already
            // thrown a 400 fault from GetNameHashByHash before any session is read.
            HistoricalZoneResults results = new HistoricalZoneResults(zone.Name);

            // Sessions come back highest changelist first, and entries are added to each series in
            // that order.
            foreach (CaptureSession session in matchedSessions)
            {
                // Go through each result we have and make sure that they are in fact from the zone we want.
                foreach (CaptureFpsResult fpsResult in session.FpsResults.Where(item => item.Zone == zone))
                {
                    // .Value cannot fail because the criteria excluded null changelists. For FPS
                    // and frametime only the average and standard deviation are sent, not the
                    // minimum and maximum.
                    results.FpsResults.AddResult(session.ChangelistNumber.Value, fpsResult.Average, fpsResult.StandardDeviation);
                }
                foreach (CaptureFrametimeResult frameResult in session.FrametimeResults.Where(item => item.Zone == zone))
                {
                    results.FrametimeResults.AddResult(session.ChangelistNumber.Value, frameResult.Average, frameResult.StandardDeviation);
                }
                foreach (CaptureCpuResult cpuResult in session.CpuResults.Where(item => item.Zone == zone))
                {
                    // CPU, GPU and thread rows are turned back into the upload DTO shapes, so the
                    // client gets the same fields it sent for those kinds.
                    results.CpuResults.AddResult(session.ChangelistNumber.Value, this.ConvertToCpuResult(cpuResult));
                }
                // Rows whose draw list was not found at upload are skipped, so ConvertToGpuResult
                // never reads Name through a null DrawList here.
                foreach (CaptureGpuResult gpuResult in session.GpuResults.Where(item => item.Zone == zone && item.DrawList != null))
                {
                    results.GpuResults.AddResult(session.ChangelistNumber.Value, this.ConvertToGpuResult(gpuResult));
                }
                foreach (CaptureThreadResult threadResult in session.ThreadResults.Where(item => item.Zone == zone))
                {
                    results.ThreadResults.AddResult(session.ChangelistNumber.Value, ConvertToThreadResult(threadResult));
                }
            }
            return results;
        }

        private NameHashDtos RetrievePerfStatBuildZonesCommand(IRepositoryLocator locator, string buildNumber)
        {
            // Throws a 400 fault when the build has no PerfStats session.
            CaptureSession captureSession = this.GetPerfStatCaptureSessionByBuild(locator, buildNumber);
            // Collects every PerfStats session of the build across platforms, levels and build
            // configs; the session fetched above only proves that at least one exists.
            IList<CaptureSession> captureSessions = locator.FindAll<CaptureSession>(DetachedCriteria.For<CaptureSession>()
                .CreateAlias("Build", "b")
                .Add(Restrictions.Eq("b.Identifier", buildNumber))
                .Add(Restrictions.Eq("PerfStats", true)));

            // As in the changelist variant, querying the result base type gathers zones from every
            // result kind of those sessions, grouped per result table.
            DetachedCriteria criteria = DetachedCriteria.For<CaptureResultBase>()
                .Add(Restrictions.In("Session", captureSessions.ToArray()))
                .SetProjection(Projections.ProjectionList().Add(Projections.GroupProperty("Zone")));

            IList<CaptureZone> matched = locator.FindAll<CaptureSession, CaptureZone>(criteria);

            NameHashDtos zones = new NameHashDtos();
            foreach (CaptureZone zone in matched)
            {
                NameHashDto dto = new NameHashDto(zone.Name);
                if (!zones.Items.Contains(dto))
                {
                    zones.Items.Add(dto);
                }
            }

            return zones;
        }

        /// <summary>
        /// Builds a zone's trend over PerfStats sessions whose build identifier sorts at or below
        /// the given one, and labels entries by build identifier instead of changelist. maxResults
        /// caps the sessions read, taken in descending identifier order, and each session can still
        /// contribute several entries to a series.
        /// </summary>
        private HistoricalZoneResults RetrievePerfStatHistoricalResultsForZoneCommand(IRepositoryLocator locator,
            string buildNumber, uint zoneHash, uint maxResults)
        {
            // Get the zone with the desired hash from the database
            CaptureZone zone = this.GetNameHashByHash<CaptureZone>(locator, zoneHash);

            // Validate the build.
            this.GetAssetByIdentifier<Build>(locator, buildNumber, true);
            
            // The "Le" test compares identifiers as strings, so for buildNumber "9" a build "10"
            // also matches ("10" < "9" lexically), while "90" does not.
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>()
                .CreateAlias("Build", "b")
                .Add(Restrictions.Le("b.Identifier", buildNumber))
                .Add(Restrictions.Eq("PerfStats", true))
                .AddOrder(Order.Desc("b.Identifier"));
            // Ordering is set on the criteria itself here, so the FindAll overload without an
            // Order argument is used, unlike the changelist history.
            IList<CaptureSession> matchedSessions =
                locator.FindAll<CaptureSession>(criteria, 0, (int)maxResults);

            HistoricalZoneResults results = new HistoricalZoneResults(zone.Name);

            foreach (CaptureSession session in matchedSessions)
            {
                // Go through each result we have and make sure that they are in fact from the zone we want.
                foreach (CaptureFpsResult fpsResult in session.FpsResults.Where(item => item.Zone == zone))
                {
                    // Entries are keyed by the build identifier text instead of a changelist
                    // number, through AddResult overloads that take a string.
                    results.FpsResults.AddResult(
                        session.Build.Identifier, 
                        fpsResult.Average, 
                        fpsResult.StandardDeviation);
                }
                foreach (CaptureFrametimeResult frameResult in session.FrametimeResults.Where(item => item.Zone == zone))
                {
                    results.FrametimeResults.AddResult(
                        session.Build.Identifier, 
                        frameResult.Average, 
                        frameResult.StandardDeviation);
                }
                foreach (CaptureCpuResult cpuResult in session.CpuResults.Where(item => item.Zone == zone))
                {
                    results.CpuResults.AddResult(
                        session.Build.Identifier, 
                        this.ConvertToCpuResult(cpuResult));
                }
                // The same null draw-list filter as the changelist history keeps
                // ConvertToGpuResult from reading Name through a missing draw list.
                foreach (CaptureGpuResult gpuResult in session.GpuResults.Where(item => item.Zone == zone && item.DrawList != null))
                {
                    results.GpuResults.AddResult(session.Build.Identifier, this.ConvertToGpuResult(gpuResult));
                }
                foreach (CaptureThreadResult threadResult in session.ThreadResults.Where(item => item.Zone == zone))
                {
                    results.ThreadResults.AddResult(session.Build.Identifier, ConvertToThreadResult(threadResult));
                }
            }
            return results;
        }

        /// <summary>
        /// Lists which metrics an automated test run has: fixed labels for FPS, frametime and
        /// draw-list data when at least one such row exists, followed by every distinct thread
        /// name. For example, sessions with FPS rows and threads named Main and Render but no
        /// frametime or draw-list rows give Fps, Main, Render.
        /// </summary>
        private List<string> RetrieveAutomatedTestPerformanceMetricsCommand(IRepositoryLocator locator, uint automatedTestNumber,
            string buildIdentifier, LORVIVIO.Platform.Platform platformVal, uint levelIdentifier)
        {
            Build buildObj = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            // The level is sought by the decimal text of its identifier, the same form the uploads
            // use when they look a level up from its name hash, so 4021 is sought as "4021".
            Level levelObj = GetAssetByIdentifier<Level>(locator, levelIdentifier.ToString(), true);
            EnumReference<LORVIVIO.Platform.Platform> platformObj = GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, platformVal);

            // Retrieve the sessions.
            IList<CaptureSession> dbSessions = this.GetExistingCaptureSessions(locator, buildObj, platformObj, levelObj, automatedTestNumber);

            List<string> metrics = new List<string>();
            // With no matching sessions the list stays empty rather than failing.
            if (dbSessions.Any())
            {
                // Each existence check fetches one row only to test it against null; none of the
                // row's values are read.
                DetachedCriteria criteria;
                LORVIVIO.Statistics.Domain.Entities.Captures.CaptureFpsResult fpsResult;
                LORVIVIO.Statistics.Domain.Entities.Captures.CaptureFrametimeResult frametimeResult;
                LORVIVIO.Statistics.Domain.Entities.Captures.CaptureDrawListResult drawListResult;

                // Fps
                criteria = DetachedCriteria.For<CaptureFpsResult>()
                    .Add(Restrictions.In("Session", dbSessions.ToArray()));
                fpsResult = locator.FindFirst<CaptureFpsResult>(criteria);
                if (fpsResult != null)
                {
                    metrics.Add("Fps");
                }

                // Frametime
                criteria = DetachedCriteria.For<CaptureFrametimeResult>()
                    .Add(Restrictions.In("Session", dbSessions.ToArray()));
                frametimeResult = locator.FindFirst<CaptureFrametimeResult>(criteria);
                if (frametimeResult != null)
                {
                    metrics.Add("Frametime");
                }

                // Draw List
                criteria = DetachedCriteria.For<CaptureDrawListResult>()
                    .Add(Restrictions.In("Session", dbSessions.ToArray()));
                drawListResult = locator.FindFirst<CaptureDrawListResult>(criteria);
                if (drawListResult != null)
                {
                    metrics.Add("Draw List");
                }

                // Thread
                criteria = DetachedCriteria.For<CaptureThreadResult>()
                    .CreateAlias("Name", "ctn")
                    .SetProjection(Projections.ProjectionList()
                        .Add(Projections.Distinct(Projections.Property("ctn.Name"))))
                    .Add(Restrictions.In("Session", dbSessions.ToArray()));
                // Thread names follow the fixed labels as they come from the query, one per
                // distinct thread name across all matched sessions.
                IList<String> threadMetrics = locator.FindAll<CaptureThreadResult, String>(criteria);
                metrics.AddRange(threadMetrics);
            }

            return metrics;
        }

        /// <summary>
        /// Aggregates the rows of every matched session: for each of Minimum, Maximum and Average
        /// it takes the smallest, the mean and the largest value across rows. For example FPS rows
        /// with Average 30 and 50 give MinAverage 30, AverageAverage 40 and MaxAverage 50.
        /// </summary>
        private TestSessionSummary RetreieveAutomatedTestPerformanceSummaryCommand(IRepositoryLocator locator, uint automatedTestNumber,
            string buildIdentifier, LORVIVIO.Platform.Platform platformVal, uint levelIdentifier)
        {
            Build buildObj = GetAssetByIdentifier<Build>(locator, buildIdentifier, true);
            Level levelObj = GetAssetByIdentifier<Level>(locator, levelIdentifier.ToString(), true);
            EnumReference<LORVIVIO.Platform.Platform> platformObj = GetEnumReferenceByValue<LORVIVIO.Platform.Platform>(locator, platformVal);

            // Retrieve the sessions.
            IList<CaptureSession> dbSessions = this.GetExistingCaptureSessions(locator, buildObj, platformObj, levelObj, automatedTestNumber);

            TestSessionSummary summary = new TestSessionSummary();
            // With no matching sessions no aggregate query runs and the summary is returned as
            // constructed.
            if (dbSessions.Any())
            {
                DetachedCriteria criteria;

                // Fps
                criteria = DetachedCriteria.For<CaptureFpsResult>()
                    .SetProjection(Projections.ProjectionList()
                        .Add(Projections.Min("Minimum"), "MinMin")
                        .Add(Projections.Avg("Minimum"), "AverageMin")
                        .Add(Projections.Max("Minimum"), "MaxMin")
                        .Add(Projections.Min("Maximum"), "MinMax")
                        .Add(Projections.Avg("Maximum"), "AverageMax")
                        .Add(Projections.Max("Maximum"), "MaxMax")
                        .Add(Projections.Min("Average"), "MinAverage")
                        .Add(Projections.Avg("Average"), "AverageAverage")
                        .Add(Projections.Max("Average"), "MaxAverage"))
                    .Add(Restrictions.In("Session", dbSessions.ToArray()))
                    .SetFirstResult(0)
                    .SetMaxResults(1)
                    .SetResultTransformer(Transformers.AliasToBean(typeof(SummaryInfo)));
                // With no FPS rows the aggregates come back as one row of nulls or no row,
                // depending on the database.
                summary.FpsInfo = locator.FindAll<CaptureFpsResult, SummaryInfo>(criteria).FirstOrDefault();
                                
                // Thread
                criteria = DetachedCriteria.For<CaptureThreadResult>()
                    .CreateAlias("Name", "tn")
                    .SetProjection(Projections.ProjectionList()
                            .Add(Projections.Property("tn.Name"), "Name")
                            .Add(Projections.Min("Minimum"), "MinMin")
                            .Add(Projections.Avg("Minimum"), "AverageMin")
                            .Add(Projections.Max("Minimum"), "MaxMin")
                            .Add(Projections.Min("Maximum"), "MinMax")
                            .Add(Projections.Avg("Maximum"), "AverageMax")
                            .Add(Projections.Max("Maximum"), "MaxMax")
                            .Add(Projections.Min("Average"), "MinAverage")
                            .Add(Projections.Avg("Average"), "AverageAverage")
                            .Add(Projections.Max("Average"), "MaxAverage")
                            .Add(Projections.GroupProperty("Name")))
                    .Add(Restrictions.In("Session", dbSessions.ToArray()))
                    .SetResultTransformer(Transformers.AliasToBean(typeof(ThreadSummaryInfo)));
                // AliasToBean fills each result object by matching projection aliases to property
                // names, so the alias strings must match the summary class properties; the
                // group-by on Name gives one thread summary per thread name.
                summary.ThreadInfo.AddRange(locator.FindAll<CaptureThreadResult, ThreadSummaryInfo>(criteria));

                // Cpu
                criteria = DetachedCriteria.For<CaptureCpuResult>()
                    .CreateAlias("Set", "s")
                    .CreateAlias("Metric", "m")
                    .SetProjection(Projections.ProjectionList()
                        .Add(Projections.Property("s.Name"), "Set")
                        .Add(Projections.Property("m.Name"), "Name")
                        .Add(Projections.Min("Minimum"), "MinMin")
                        .Add(Projections.Avg("Minimum"), "AverageMin")
                        .Add(Projections.Max("Minimum"), "MaxMin")
                        .Add(Projections.Min("Maximum"), "MinMax")
                        .Add(Projections.Avg("Maximum"), "AverageMax")
                        .Add(Projections.Max("Maximum"), "MaxMax")
                        .Add(Projections.Min("Average"), "MinAverage")
                        .Add(Projections.Avg("Average"), "AverageAverage")
                        .Add(Projections.Max("Average"), "MaxAverage")
                        .Add(Projections.GroupProperty("Set"))
                        .Add(Projections.GroupProperty("Metric")))
                    .Add(Restrictions.In("Session", dbSessions.ToArray()))
                    .SetResultTransformer(Transformers.AliasToBean(typeof(CpuSummaryInfo)));
                // Grouping on both Set and Metric gives one summary per set and metric pair, so a
                // metric named Update in two sets yields two entries.
                summary.CpuInfo.AddRange(locator.FindAll<CaptureThreadResult, CpuSummaryInfo>(criteria));

                // Draw List
                criteria = DetachedCriteria.For<CaptureDrawListResult>()
                    .CreateAlias("DrawList", "dl")
                    .SetProjection(Projections.ProjectionList()
                        .Add(Projections.Property("dl.Name"), "Name")
                        .Add(Projections.Min("Minimum"), "MinMin")
                        .Add(Projections.Avg("Minimum"), "AverageMin")
                        .Add(Projections.Max("Minimum"), "MaxMin")
                        .Add(Projections.Min("Maximum"), "MinMax")
                        .Add(Projections.Avg("Maximum"), "AverageMax")
                        .Add(Projections.Max("Maximum"), "MaxMax")
                        .Add(Projections.Min("Average"), "MinAverage")
                        .Add(Projections.Avg("Average"), "AverageAverage")
                        .Add(Projections.Max("Average"), "MaxAverage")
                        .Add(Projections.GroupProperty("DrawList")))
                    .Add(Restrictions.In("Session", dbSessions.ToArray()))
                    .SetResultTransformer(Transformers.AliasToBean(typeof(DrawListSummaryInfo)));
                // One summary per draw list, named through the DrawList alias join; CreateAlias
                // makes an inner join by default, so rows without a draw list drop out of this
                // query.
                summary.DrawListInfo.AddRange(locator.FindAll<CaptureDrawListResult, DrawListSummaryInfo>(criteria));
            }

            return summary;
        }
        #endregion // Command Handlers

        #region Private Methods
        
        /// <summary>
        /// Every field must match, including build config and changelist, for an upload to replace
        /// a stored capture.
        /// </summary>
        private CaptureSession GetExistingCaptureSession(IRepositoryLocator locator, Build build, EnumReference<LORVIVIO.Platform.Platform> platform,
            Level level, EnumReference<BuildConfig> buildConfig, uint changelistNumber)
        {
            // Eq on an entity property compares by the entity's identifier, so the entities passed
            // in must be the stored rows resolved earlier in the command.
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.Eq("Build", build))
                .Add(Restrictions.Eq("Platform", platform))
                .Add(Restrictions.Eq("Level", level))
                .Add(Restrictions.Eq("BuildConfig", buildConfig))
                .Add(Restrictions.Eq("ChangelistNumber", changelistNumber));
            return locator.FindFirst<CaptureSession>(criteria);
        }

        /// <summary>
        /// Matches on the automated test number rather than changelist or build config, so sessions
        /// from any build config are included.
        /// </summary>
        private IList<CaptureSession> GetExistingCaptureSessions(IRepositoryLocator locator, Build build, EnumReference<LORVIVIO.Platform.Platform> platform,
            Level level, uint automatedTestNumber)
        {
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.Eq("Build", build))
                .Add(Restrictions.Eq("Platform", platform))
                .Add(Restrictions.Eq("Level", level))
                .Add(Restrictions.Eq("AutomatedTestNumber", automatedTestNumber));
            // Returns every match, possibly an empty list, which both callers test with Any before
            // querying results.
            return locator.FindAll<CaptureSession>(criteria);
        }

        /// <summary>
        /// The PerfStats flag keeps changelist captures of the same build out of the replacement.
        /// </summary>
        private CaptureSession GetExistingPerfStatsCaptureSession(IRepositoryLocator locator, Build build, EnumReference<LORVIVIO.Platform.Platform> platform,
            Level level, EnumReference<BuildConfig> buildConfig)
        {
            DetachedCriteria criteria = DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.Eq("Build", build))
                .Add(Restrictions.Eq("Platform", platform))
                .Add(Restrictions.Eq("Level", level))
                .Add(Restrictions.Eq("BuildConfig", buildConfig))
                .Add(Restrictions.Eq("PerfStats", true));
            return locator.FindFirst<CaptureSession>(criteria);
        }

        /// <summary>
        /// Retrieves the name hash with the given name, creating it if it doesn't exist.
        /// </summary>
        private T GetOrCreateNameHash<T>(IRepositoryLocator locator, String name)
            where T : NameHashBase, new()
        {
            // Looked up by name, not by hash; the hash is computed only when the entry is first
            // created.
            DetachedCriteria criteria = DetachedCriteria.For<T>()
                .Add(Restrictions.Eq("Name", name));
            T nameHash = locator.FindFirst<T>(criteria);
            if (nameHash == null)
            {
                nameHash = new T();
                nameHash.Name = name;
                // Same hash function and seed 0 as the level lookup, so clients can address names
                // by hash.
                nameHash.Hash = StringHashUtil.atStringHash(name, 0u);
                locator.Save<T>(nameHash);
            }
            // Returns the entity on both paths, so callers assign it to a result row without
            // checking for null.
            return nameHash;
        }

        /// <summary>
        /// The reverse of GetOrCreateNameHash: resolves a hash sent by a client back to its stored
        /// entry and never creates one.
        /// </summary>
        private T GetNameHashByHash<T>(IRepositoryLocator locator, uint hash)
            where T : NameHashBase
        {
            DetachedCriteria criteria = DetachedCriteria.For<T>()
                .Add(Restrictions.Eq("Hash", hash));

            // An unknown hash is a client error, reported as a 400 fault.
            T nameHash = locator.FindFirst<T>(criteria);
            if (nameHash == null)
            {
                throw new WebFaultException<string>(
                    String.Format("Name hash of type '{0}' with hash '{1}' doesn't exist in the database.",
                        typeof(T).Name, hash),
                        HttpStatusCode.BadRequest);
            }
            return nameHash;
        }

        /// <summary>
        /// Produces one row per uploaded CPU stat, resolving or creating the set and metric names
        /// for each; an empty collection yields no rows.
        /// </summary>
        private IEnumerable<CaptureCpuResult> ProcessCpuResults(IRepositoryLocator locator, CaptureSession session,
            CaptureZone zone, ICollection<CpuResult> results)
        {
            foreach (CpuResult result in results)
            {
                // The constructor links the row to its session and zone, the same objects the
                // caller appends the row to.
                CaptureCpuResult captureResult = new CaptureCpuResult(session, zone);
                captureResult.Set = this.GetOrCreateNameHash<CaptureCpuSet>(locator, result.Set);
                captureResult.Metric = this.GetOrCreateNameHash<CaptureCpuMetric>(locator, result.Name);
                captureResult.Minimum = result.Min;
                captureResult.Maximum = result.Max;
                captureResult.Average = result.Average;
                captureResult.StandardDeviation = result.StandardDeviation;

                yield return captureResult;
            }
        }

        /// <summary>
        /// Produces one row per uploaded draw-list stat, linked to an existing draw list found by
        /// name.
        /// </summary>
        private IEnumerable<LORVIVIO.Statistics.Domain.Entities.Captures.CaptureDrawListResult> ProcessDrawListResults(IRepositoryLocator locator,
            CaptureSession session, CaptureZone zone, ICollection<DrawListResult> results)
        {
            foreach (DrawListResult result in results)
            {
                LORVIVIO.Statistics.Domain.Entities.Captures.CaptureDrawListResult captureResult = new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureDrawListResult(session, zone);
                captureResult.DrawList = GetDrawListByName(locator, result.Name);
                captureResult.Minimum = result.Min;
                captureResult.Maximum = result.Max;
                captureResult.Average = result.Average;
                captureResult.StandardDeviation = result.StandardDeviation;

                yield return captureResult;
            }
        }

        private LORVIVIO.Statistics.Domain.Entities.GameAssets.DrawList GetDrawListByName(IRepositoryLocator locator, String name)
        {
            // Draw lists are only looked up, never created; an unknown name gives a result with a
            // null DrawList.
            DetachedCriteria criteria = DetachedCriteria.For<LORVIVIO.Statistics.Domain.Entities.GameAssets.DrawList>()
                .Add(Restrictions.Eq("Name", name));
            return locator.FindFirst<LORVIVIO.Statistics.Domain.Entities.GameAssets.DrawList>(criteria);
        }

        /// <summary>
        /// Copies the four values one to one and does not use the locator. A null FpsResult throws
        /// a NullReferenceException inside the zone loop, before the session is saved.
        /// </summary>
        private LORVIVIO.Statistics.Domain.Entities.Captures.CaptureFpsResult ProcessFpsResult(IRepositoryLocator locator,
            CaptureSession session, CaptureZone zone, FpsResult result)
        {
            return new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureFpsResult(session, zone)
            {
                Minimum = result.Min,
                Maximum = result.Max,
                Average = result.Average,
                StandardDeviation = result.StandardDeviation
            };
        }

        /// <summary>
        /// The same one-to-one copy as the FPS row, applied to frame times.
        /// </summary>
        private LORVIVIO.Statistics.Domain.Entities.Captures.CaptureFrametimeResult ProcessFrametimeResult(IRepositoryLocator locator,
            CaptureSession session, CaptureZone zone, FrametimeResult result)
        {
            return new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureFrametimeResult(session, zone)
            {
                Minimum = result.Min,
                Maximum = result.Max,
                Average = result.Average,
                StandardDeviation = result.StandardDeviation
            };
        }

        /// <summary>
        /// GPU rows carry only a time per draw list; the draw list is looked up rather than
        /// created, so an unknown name stores a row with no draw list.
        /// </summary>
        private IEnumerable<LORVIVIO.Statistics.Domain.Entities.Captures.CaptureGpuResult> ProcessGpuResults(IRepositoryLocator locator,
            LORVIVIO.Statistics.Domain.Entities.Captures.CaptureSession session, LORVIVIO.Statistics.Domain.Entities.Captures.CaptureZone zone, 
            ICollection<GpuResult> results)
        {
            foreach (GpuResult result in results)
            {
                LORVIVIO.Statistics.Domain.Entities.Captures.CaptureGpuResult captureResult = new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureGpuResult(session, zone);
                captureResult.DrawList = GetDrawListByName(locator, result.Name);
                captureResult.Time = result.Time;

                yield return captureResult;
            }
        }

        /// <summary>
        /// Each memory row holds four groups of minimum, maximum, average and deviation, for game
        /// and resource memory, physical and virtual, keyed by a bucket name created on first use.
        /// </summary>
        private IEnumerable<LORVIVIO.Statistics.Domain.Entities.Captures.CaptureMemoryResult> ProcessMemoryResults(IRepositoryLocator locator,
            CaptureSession session, CaptureZone zone, ICollection<MemoryResult> results)
        {
            foreach (MemoryResult result in results)
            {
                LORVIVIO.Statistics.Domain.Entities.Captures.CaptureMemoryResult captureResult = new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureMemoryResult(session, zone);
                captureResult.BucketName = this.GetOrCreateNameHash<CaptureMemoryBucketName>(locator, result.Name);
                captureResult.MinimumGamePhysical = result.GamePhysical.Min;
                captureResult.MaximumGamePhysical = result.GamePhysical.Max;
                captureResult.AverageGamePhysical = result.GamePhysical.Average;
                captureResult.GamePhysicalStandardDeviation = result.GamePhysical.StandardDeviation;
                captureResult.MinimumGameVirtual = result.GameVirtual.Min;
                captureResult.MaximumGameVirtual = result.GameVirtual.Max;
                captureResult.AverageGameVirtual = result.GameVirtual.Average;
                captureResult.GameVirtualStandardDeviation = result.GameVirtual.StandardDeviation;
                captureResult.MinimumResourcePhysical = result.ResourcePhysical.Min;
                captureResult.MaximumResourcePhysical = result.ResourcePhysical.Max;
                captureResult.AverageResourcePhysical = result.ResourcePhysical.Average;
                captureResult.ResourcePhysicalStandardDeviation = result.ResourcePhysical.StandardDeviation;
                captureResult.MinimumResourceVirtual = result.ResourceVirtual.Min;
                captureResult.MaximumResourceVirtual = result.ResourceVirtual.Max;
                captureResult.AverageResourceVirtual = result.ResourceVirtual.Average;
                captureResult.ResourceVirtualStandardDeviation = result.ResourceVirtual.StandardDeviation;

                yield return captureResult;
            }
        }

        /// <summary>
        /// Maps eighteen optional ped and vehicle groups, eleven for peds and seven for vehicles;
        /// each group present in the upload fills its minimum, maximum and average fields.
        /// </summary>
        private LORVIVIO.Statistics.Domain.Entities.Captures.CapturePedAndVehicleResult ProcessPedAndVehicleResults(IRepositoryLocator locator,
            LORVIVIO.Statistics.Domain.Entities.Captures.CaptureSession session, LORVIVIO.Statistics.Domain.Entities.Captures.CaptureZone zone,
            PedAndVehicleResult result)
        {
            LORVIVIO.Statistics.Domain.Entities.Captures.CapturePedAndVehicleResult captureResult = new LORVIVIO.Statistics.Domain.Entities.Captures.CapturePedAndVehicleResult(session, zone);

            // A missing stat group leaves its fields at their defaults instead of failing, so
            // partial counts can be stored.
            if (result.NumPeds != null)
            {
                captureResult.MinNumPeds = result.NumPeds.Min;
                captureResult.MaxNumPeds = result.NumPeds.Max;
                captureResult.AvgNumPeds = result.NumPeds.Average;
            }
            if (result.NumActivePeds != null)
            {
                captureResult.MinActivePeds = result.NumActivePeds.Min;
                captureResult.MaxActivePeds = result.NumActivePeds.Max;
                captureResult.AvgActivePeds = result.NumActivePeds.Average;
            }
            if (result.NumInactivePeds != null)
            {
                captureResult.MinInactivePeds = result.NumInactivePeds.Min;
                captureResult.MaxInactivePeds = result.NumInactivePeds.Max;
                captureResult.AvgInactivePeds = result.NumInactivePeds.Average;
            }
            if (result.NumEventScanHiPeds != null)
            {
                captureResult.MinEventScanHiPeds = result.NumEventScanHiPeds.Min;
                captureResult.MaxEventScanHiPeds = result.NumEventScanHiPeds.Max;
                captureResult.AvgEventScanHiPeds = result.NumEventScanHiPeds.Average;
            }
            if (result.NumEventScanLoPeds != null)
            {
                captureResult.MinEventScanLoPeds = result.NumEventScanLoPeds.Min;
                captureResult.MaxEventScanLoPeds = result.NumEventScanLoPeds.Max;
                captureResult.AvgEventScanLoPeds = result.NumEventScanLoPeds.Average;
            }
            if (result.NumMotionTaskHiPeds != null)
            {
                captureResult.MinMotionTaskHiPeds = result.NumMotionTaskHiPeds.Min;
                captureResult.MaxMotionTaskHiPeds = result.NumMotionTaskHiPeds.Max;
                captureResult.AvgMotionTaskHiPeds = result.NumMotionTaskHiPeds.Average;
            }
            if (result.NumMotionTaskLoPeds != null)
            {
                captureResult.MinMotionTaskLoPeds = result.NumMotionTaskLoPeds.Min;
                captureResult.MaxMotionTaskLoPeds = result.NumMotionTaskLoPeds.Max;
                captureResult.AvgMotionTaskLoPeds = result.NumMotionTaskLoPeds.Average;
            }
            if (result.NumPhysicsHiPeds != null)
            {
                captureResult.MinPhysicsHiPeds = result.NumPhysicsHiPeds.Min;
                captureResult.MaxPhysicsHiPeds = result.NumPhysicsHiPeds.Max;
                captureResult.AvgPhysicsHiPeds = result.NumPhysicsHiPeds.Average;
            }
            if (result.NumPhysicsLoPeds != null)
            {
                captureResult.MinPhysicsLoPeds = result.NumPhysicsLoPeds.Min;
                captureResult.MaxPhysicsLoPeds = result.NumPhysicsLoPeds.Max;
                captureResult.AvgPhysicsLoPeds = result.NumPhysicsLoPeds.Average;
            }
            if (result.NumEntityScanHiPeds != null)
            {
                captureResult.MinEntityScanHiPeds = result.NumEntityScanHiPeds.Min;
                captureResult.MaxEntityScanHiPeds = result.NumEntityScanHiPeds.Max;
                captureResult.AvgEntityScanHiPeds = result.NumEntityScanHiPeds.Average;
            }
            if (result.NumEntityScanLoPeds != null)
            {
                captureResult.MinEntityScanLoPeds = result.NumEntityScanLoPeds.Min;
                captureResult.MaxEntityScanLoPeds = result.NumEntityScanLoPeds.Max;
                captureResult.AvgEntityScanLoPeds = result.NumEntityScanLoPeds.Average;
            }
            if (result.NumVehicles != null)
            {
                captureResult.MinNumVehicles = result.NumVehicles.Min;
                captureResult.MaxNumVehicles = result.NumVehicles.Max;
                captureResult.AvgNumVehicles = result.NumVehicles.Average;
            }
            if (result.NumActiveVehicles != null)
            {
                captureResult.MinActiveVehicles = result.NumActiveVehicles.Min;
                captureResult.MaxActiveVehicles = result.NumActiveVehicles.Max;
                captureResult.AvgActiveVehicles = result.NumActiveVehicles.Average;
            }
            if (result.NumInactiveVehicles != null)
            {
                captureResult.MinInactiveVehicles = result.NumInactiveVehicles.Min;
                captureResult.MaxInactiveVehicles = result.NumInactiveVehicles.Max;
                captureResult.AvgInactiveVehicles = result.NumInactiveVehicles.Average;
            }
            if (result.NumRealVehicles != null)
            {
                captureResult.MinRealVehicles = result.NumRealVehicles.Min;
                captureResult.MaxRealVehicles = result.NumRealVehicles.Max;
                captureResult.AvgRealVehicles = result.NumRealVehicles.Average;
            }
            if (result.NumDummyVehicles != null)
            {
                captureResult.MinDummyVehicles = result.NumDummyVehicles.Min;
                captureResult.MaxDummyVehicles = result.NumDummyVehicles.Max;
                captureResult.AvgDummyVehicles = result.NumDummyVehicles.Average;
            }
            if (result.NumSuperDummyVehicles != null)
            {
                captureResult.MinSuperDummyVehicles = result.NumSuperDummyVehicles.Min;
                captureResult.MaxSuperDummyVehicles = result.NumSuperDummyVehicles.Max;
                captureResult.AvgSuperDummyVehicles = result.NumSuperDummyVehicles.Average;
            }
            if (result.NumNetworkDummyVehicles != null)
            {
                captureResult.MinNetworkDummyVehicles = result.NumNetworkDummyVehicles.Min;
                captureResult.MaxNetworkDummyVehicles = result.NumNetworkDummyVehicles.Max;
                captureResult.AvgNetworkDummyVehicles = result.NumNetworkDummyVehicles.Average;
            }
            // Every group is checked on its own, so an upload with only NumPeds stores just those
            // three fields.
            return captureResult;
        }

        /// <summary>
        /// Both the physical and virtual groups must be present; a missing one throws when its Min
        /// is read.
        /// </summary>
        private LORVIVIO.Statistics.Domain.Entities.Captures.CaptureScriptMemoryResult ProcessScriptMemoryResult(IRepositoryLocator locator,
            CaptureSession session, CaptureZone zone, ScriptMemResult result)
        {
            return new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureScriptMemoryResult(session, zone)
            {
                MinimumPhysical = result.Physical.Min,
                MaximumPhysical = result.Physical.Max,
                AveragePhysical = result.Physical.Average,
                PhysicalStandardDeviation = result.Physical.StandardDeviation,
                MinimumVirtual = result.Virtual.Min,
                MaximumVirtual = result.Virtual.Max,
                AverageVirtual = result.Virtual.Average,
                VirtualStandardDeviation = result.Virtual.StandardDeviation
            };
        }

        /// <summary>
        /// Flattens each module's category dictionary into rows; a module with no categories yields
        /// no rows, but its module name row is still created.
        /// </summary>
        private IEnumerable<LORVIVIO.Statistics.Domain.Entities.Captures.CaptureStreamingMemoryResult> ProcessStreamingMemoryResults(IRepositoryLocator locator,
            CaptureSession session, CaptureZone zone, ICollection<StreamingMemoryResult> results)
        {
            foreach (StreamingMemoryResult result in results)
            {
                CaptureStreamingMemoryModuleName module = 
                    this.GetOrCreateNameHash<CaptureStreamingMemoryModuleName>(locator, result.ModuleName);

                // One row per category per module: a module with three categories gives three rows
                // sharing the same module entry.
                foreach (KeyValuePair<string, StreamingMemoryStat> pair in result.Categories)
                {
                    LORVIVIO.Statistics.Domain.Entities.Captures.CaptureStreamingMemoryResult captureResult = 
                        new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureStreamingMemoryResult(session, zone);
                    captureResult.Module = module;
                    captureResult.Category = 
                        this.GetOrCreateNameHash<CaptureStreamingMemoryCategoryName>(locator, pair.Key);
                    captureResult.PhysicalMemory = pair.Value.Physical;
                    captureResult.VirtualMemory = pair.Value.Virtual;

                    yield return captureResult;
                }
            }
        }

        /// <summary>
        /// Produces one row per thread stat, with the thread name resolved or created for each.
        /// </summary>
        private IEnumerable<LORVIVIO.Statistics.Domain.Entities.Captures.CaptureThreadResult> ProcessThreadResults(IRepositoryLocator locator,
            LORVIVIO.Statistics.Domain.Entities.Captures.CaptureSession session, LORVIVIO.Statistics.Domain.Entities.Captures.CaptureZone zone, 
            ICollection<ThreadResult> results)
        {
            foreach (ThreadResult result in results)
            {
                LORVIVIO.Statistics.Domain.Entities.Captures.CaptureThreadResult captureResult = new LORVIVIO.Statistics.Domain.Entities.Captures.CaptureThreadResult(session, zone);
                captureResult.Name = this.GetOrCreateNameHash<CaptureThreadName>(locator, result.Name);
                captureResult.Minimum = result.Min;
                captureResult.Maximum = result.Max;
                captureResult.Average = result.Average;
                captureResult.StandardDeviation = result.StandardDeviation;

                yield return captureResult;
            }
        }

        /// <summary>
        /// Turns a changelist with no stored sessions into a 400 fault for the caller.
        /// </summary>
        private CaptureSession GetCaptureSessionByChangelist(IRepositoryLocator locator, uint changelistNumber)
        {
            DetachedCriteria sessionCriteria = DetachedCriteria.For<CaptureSession>()
                .Add(Restrictions.Eq("ChangelistNumber", changelistNumber));

            // FindFirst is used here, so several sessions may share the changelist.
            CaptureSession captureSession = locator.FindFirst<CaptureSession>(sessionCriteria);
            if (captureSession == null)
            {
                throw new WebFaultException<string>(
                    String.Format("Capture session with changelist number {0} doesn't exist.", changelistNumber),
                    HttpStatusCode.BadRequest);
            }

            return captureSession;
        }

        /// <summary>
        /// The PerfStats counterpart: a build that has only changelist captures still gives the 400
        /// fault.
        /// </summary>
        private CaptureSession GetPerfStatCaptureSessionByBuild(IRepositoryLocator locator, string buildNumber)
        {
            DetachedCriteria sessionCriteria = DetachedCriteria.For<CaptureSession>()
                .CreateAlias("Build", "b")
                .Add(Restrictions.Eq("b.Identifier", buildNumber))
                .Add(Restrictions.Eq("PerfStats", true));

            CaptureSession captureSession = locator.FindFirst<CaptureSession>(sessionCriteria);
            if (captureSession == null)
            {
                throw new WebFaultException<string>(
                    String.Format("Capture session with build number {0} doesn't exist.", buildNumber),
                    HttpStatusCode.BadRequest);
            }

            return captureSession;
        }

#region Convert DB entities to result objects

        /// <summary>
        /// Builds an FPS DTO from the same four values the upload carried.
        /// </summary>
        private FpsResult ConvertToFpsResult(CaptureFpsResult dbResult)
        {
            return new FpsResult()
            {
                Min = dbResult.Minimum,
                Max = dbResult.Maximum,
                Average = dbResult.Average,
                StandardDeviation = dbResult.StandardDeviation
            };
        }
        
        private FrametimeResult ConvertToFrametimeResult(CaptureFrametimeResult dbResult)
        {
            return new FrametimeResult()
            {
                Min = dbResult.Minimum,
                Max = dbResult.Maximum,
                Average = dbResult.Average,
                StandardDeviation = dbResult.StandardDeviation
            };
        }

        /// <summary>
        /// Reads DrawList.Name, so the row must have a resolved draw list.
        /// </summary>
        public DrawListResult ConvertToDrawListResult(LORVIVIO.Statistics.Domain.Entities.Captures.CaptureDrawListResult dbResult)
        {
            return new DrawListResult()
            {
                Name = dbResult.DrawList.Name,
                Min = dbResult.Minimum,
                Max = dbResult.Maximum,
                Average = dbResult.Average,
                StandardDeviation = dbResult.StandardDeviation
            };
        }

        /// <summary>
        /// Reads Metric and Set by reference; both are always set when results are stored through
        /// ProcessCpuResults.
        /// </summary>
        private CpuResult ConvertToCpuResult(CaptureCpuResult dbResult)
        {
            return new CpuResult()
            {
                Name = dbResult.Metric.Name,
                Set = dbResult.Set.Name,
                Min = dbResult.Minimum,
                Max = dbResult.Maximum,
                Average = dbResult.Average,
                StandardDeviation = dbResult.StandardDeviation
            };
        }

        /// <summary>
        /// Draw list may be null for GPU rows whose name had no stored draw list.
        /// </summary>
        private GpuResult ConvertToGpuResult(CaptureGpuResult dbResult)
        {
            return new GpuResult()
            {
                Name = dbResult.DrawList.Name,
                Time = dbResult.Time
            };
        }

        /// <summary>
        /// The thread name comes from the linked name-hash entity's Name.
        /// </summary>
        private ThreadResult ConvertToThreadResult(CaptureThreadResult dbResult)
        {
            return new ThreadResult()
            {
                Name = dbResult.Name.Name,
                Min = dbResult.Minimum,
                Max = dbResult.Maximum,
                Average = dbResult.Average,
                StandardDeviation = dbResult.StandardDeviation
            };
        }

        /// <summary>
        /// Rebuilds the four memory groups from the flat columns written by ProcessMemoryResults,
        /// passing minimum, maximum, average and deviation for each.
        /// </summary>
        private MemoryResult ConvertToMemoryResult(CaptureMemoryResult dbResult)
        {
            return new MemoryResult()
            {
                Name = dbResult.BucketName.Name,
                GamePhysical = new MemoryStat(
                    dbResult.MinimumGamePhysical,
                    dbResult.MaximumGamePhysical,
                    dbResult.AverageGamePhysical,
                    dbResult.GamePhysicalStandardDeviation),
                GameVirtual = new MemoryStat(
                    dbResult.MinimumGameVirtual,
                    dbResult.MaximumGameVirtual,
                    dbResult.AverageGameVirtual,
                    dbResult.GameVirtualStandardDeviation),
                ResourcePhysical = new MemoryStat(
                    dbResult.MinimumResourcePhysical,
                    dbResult.MaximumResourcePhysical,
                    dbResult.AverageResourcePhysical,
                    dbResult.ResourcePhysicalStandardDeviation),
                ResourceVirtual = new MemoryStat(
                    dbResult.MinimumResourceVirtual,
                    dbResult.MaximumResourceVirtual,
                    dbResult.AverageResourceVirtual,
                    dbResult.ResourceVirtualStandardDeviation)
            };
        }

        /// <summary>
        /// Regroups flat streaming rows into one module result keyed by category name; for rows
        /// with categories A, B and A the result holds A and B, and A comes from the first row.
        /// </summary>
        private StreamingMemoryResult ConvertToStreamingMemoryResult(String moduleName, 
            IEnumerable<CaptureStreamingMemoryResult> dbResults)
        {
            StreamingMemoryResult result = new StreamingMemoryResult();
            result.ModuleName = moduleName;

            // Rows are expected to belong to the given module; the module name is taken from the
            // argument, not from the rows.
            foreach (CaptureStreamingMemoryResult memResult in dbResults)
            {
                StreamingMemoryStat stat = 
                    new StreamingMemoryStat(memResult.Category.Name, memResult.VirtualMemory, memResult.PhysicalMemory);
                // When a category repeats, the first row is kept and later ones are ignored.
                if (!result.Categories.ContainsKey(memResult.Category.Name))
                {
                    result.Categories.Add(memResult.Category.Name, stat);
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the physical and virtual groups from a script memory row.
        /// </summary>
        private ScriptMemResult ConvertToScriptMemoryResult(CaptureScriptMemoryResult dbResult)
        {
            return new ScriptMemResult()
            {
                Physical = new MemoryStat(
                    dbResult.MinimumPhysical,
                    dbResult.MaximumPhysical,
                    dbResult.AveragePhysical,
                    dbResult.PhysicalStandardDeviation),
                Virtual = new MemoryStat(
                    dbResult.MinimumVirtual,
                    dbResult.MaximumVirtual,
                    dbResult.AverageVirtual,
                    dbResult.VirtualStandardDeviation)
            };
        }

        /// <summary>
        /// All eighteen groups are always filled, so groups that were null at upload come back
        /// holding whatever the entity stored for them, not null.
        /// </summary>
        private PedAndVehicleResult ConvertToPedAndVehicleResult(CapturePedAndVehicleResult dbResult)
        {
            return new PedAndVehicleResult()
            {
                NumPeds = new PedAndVehicleStat(dbResult.MinNumPeds, dbResult.MaxNumPeds, dbResult.AvgNumPeds),
                NumActivePeds = new PedAndVehicleStat(dbResult.MinActivePeds, dbResult.MaxActivePeds, dbResult.AvgActivePeds),
                NumInactivePeds = new PedAndVehicleStat(dbResult.MinInactivePeds, dbResult.MaxInactivePeds, dbResult.AvgInactivePeds),
                NumEventScanHiPeds = new PedAndVehicleStat(dbResult.MinEventScanHiPeds, dbResult.MaxEventScanHiPeds, dbResult.AvgEventScanHiPeds),
                NumEventScanLoPeds = new PedAndVehicleStat(dbResult.MinEventScanLoPeds, dbResult.MaxEventScanLoPeds, dbResult.AvgEventScanLoPeds),
                NumMotionTaskHiPeds = new PedAndVehicleStat(dbResult.MinMotionTaskHiPeds, dbResult.MaxMotionTaskHiPeds, dbResult.AvgMotionTaskHiPeds),
                NumMotionTaskLoPeds = new PedAndVehicleStat(dbResult.MinMotionTaskLoPeds, dbResult.MaxMotionTaskLoPeds, dbResult.AvgMotionTaskLoPeds),
                NumPhysicsHiPeds = new PedAndVehicleStat(dbResult.MinPhysicsHiPeds, dbResult.MaxPhysicsHiPeds, dbResult.AvgPhysicsHiPeds),
                NumPhysicsLoPeds = new PedAndVehicleStat(dbResult.MinPhysicsLoPeds, dbResult.MaxPhysicsLoPeds, dbResult.AvgPhysicsLoPeds),
                NumEntityScanHiPeds = new PedAndVehicleStat(dbResult.MinEntityScanHiPeds, dbResult.MaxEntityScanHiPeds, dbResult.AvgEntityScanHiPeds),
                NumEntityScanLoPeds = new PedAndVehicleStat(dbResult.MinEntityScanLoPeds, dbResult.MaxEntityScanLoPeds, dbResult.AvgEntityScanLoPeds),
                NumVehicles = new PedAndVehicleStat(dbResult.MinNumVehicles, dbResult.MaxNumVehicles, dbResult.AvgNumVehicles),
                NumActiveVehicles = new PedAndVehicleStat(dbResult.MinActiveVehicles, dbResult.MaxActiveVehicles, dbResult.AvgActiveVehicles),
                NumInactiveVehicles = new PedAndVehicleStat(dbResult.MinInactiveVehicles, dbResult.MaxInactiveVehicles, dbResult.AvgInactiveVehicles),
                NumRealVehicles = new PedAndVehicleStat(dbResult.MinRealVehicles, dbResult.MaxRealVehicles, dbResult.AvgRealVehicles),
                NumDummyVehicles = new PedAndVehicleStat(dbResult.MinDummyVehicles, dbResult.MaxDummyVehicles, dbResult.AvgDummyVehicles),
                NumSuperDummyVehicles = new PedAndVehicleStat(dbResult.MinSuperDummyVehicles, dbResult.MaxSuperDummyVehicles, dbResult.AvgSuperDummyVehicles),
                NumNetworkDummyVehicles = new PedAndVehicleStat(dbResult.MinNetworkDummyVehicles, dbResult.MaxNetworkDummyVehicles, dbResult.AvgNetworkDummyVehicles)
            };
        }
        #endregion // Convert DB entities to result objects

        #endregion // Private Methods
    }

} // LORVIVIO.Statistics.Server.Services namespace
