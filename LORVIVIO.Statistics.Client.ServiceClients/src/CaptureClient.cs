using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Model.Statistics.Captures.Historical;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Processed;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.ServiceContract;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Client that is used to talk to the capture service
    /// </summary>
    public class CaptureClient : ClientBaseEx<ICaptureService>, ICaptureService
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureClient"/> class.
        /// </summary>
        public CaptureClient()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureClient"/> class.
        /// </summary>
        /// <param name="displayMessageBox">
        /// A value indicating whether the user should be notified of connection
        /// failures.
        /// </param>
        public CaptureClient(bool displayMessageBox)
            : base(displayMessageBox)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CaptureClient"/> class that talks to the
        /// given statistics server.
        /// </summary>
        public CaptureClient(IServer server)
            : base(server)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CaptureClient"/> class.
        /// </summary>
        /// <param name="binding">
        /// The binding to use when communicating.
        /// </param>
        /// <param name="remoteAddress">
        /// The endpoint of the service to talk to.
        /// </param>
        /// <param name="displayMessageBox">
        /// A value indicating whether the user should be notified of connection
        /// failures.
        /// </param>
        public CaptureClient(Binding binding, EndpointAddress remoteAddress, bool displayMessageBox)
            : base(binding, remoteAddress, displayMessageBox)
        {
        }
        #endregion

        #region ICaptureService Methods
        /// <summary>
        /// Retrieves the list of changelists available to query captured stats for.
        /// </summary>
        /// <returns>
        /// A enumerable object containing all captured changelist
        /// numbers.
        /// </returns>
        public IEnumerable<uint> RetrieveChangelists()
        {
            // Every call goes through ExecuteCommand so the base class owns channel use and
            // failure handling; calling Channel directly would bypass that.
            return this.ExecuteCommand<IEnumerable<uint>>(() => this.Channel.RetrieveChangelists());
        }

        /// <summary>
        /// Retrieves the list of perfstat builds available to query captured stats for.
        /// </summary>
        /// <returns>
        /// A enumerable object containing all perfstat build numbers.
        /// </returns>
        public IEnumerable<string> RetrievePerfstatBuilds()
        {
            // Build numbers come back as strings, unlike changelists, which are unsigned integers.
            return this.ExecuteCommand<IEnumerable<string>>(() => this.Channel.RetrievePerfstatBuilds());
        }

        /// <summary>
        /// Adds the specified zone to the captured zone enum.
        /// </summary>
        /// <param name="zoneName">
        /// The name of the zone that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the zone created as part of this method.
        /// </returns>
        public NameHashDto CreateZone(String zoneName)
        {
            // The returned dto is the server's record of the zone, so callers should use it rather
            // than a value they derived locally.
            return this.ExecuteCommand<NameHashDto>(() => this.Channel.CreateZone(zoneName));
        }

        /// <summary>
        /// Adds the specified cpu set to the captured cpu set enum.
        /// </summary>
        /// <param name="setName">
        /// The name of the set that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the cpu set created as part of this method.
        /// </returns>
        public NameHashDto CreateCpuSet(String setName)
        {
            // The result is taken from the server, which creates the cpu set entry.
            return this.ExecuteCommand<NameHashDto>(() => this.Channel.CreateCpuSet(setName));
        }

        /// <summary>
        /// Adds the specified cpu metric to the captured cpu metric enum.
        /// </summary>
        /// <param name="metricName">
        /// The name of the metric that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the cpu metric created as part of this method.
        /// </returns>
        public NameHashDto CreateCpuMetric(String metricName)
        {
            // The caller receives the metric entry exactly as the server returns it.
            return this.ExecuteCommand<NameHashDto>(() => this.Channel.CreateCpuMetric(metricName));
        }

        /// <summary>
        /// Adds the specified thread name to the captured thread name enum.
        /// </summary>
        /// <param name="name">
        /// The name of thread that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the thread created as part of this method.
        /// </returns>
        public NameHashDto CreateThreadName(String name)
        {
            // Thread names go through the same create path as the other captured enums and return
            // a name and hash pair.
            return this.ExecuteCommand<NameHashDto>(() => this.Channel.CreateThreadName(name));
        }

        /// <summary>
        /// Adds the specified memory bucket to the captured memory bucket enum.
        /// </summary>
        /// <param name="bucketName">
        /// The name of the bucket that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the memory bucket created as part of this method.
        /// </returns>
        public NameHashDto CreateMemoryBucket(String bucketName)
        {
            // The memory bucket entry comes back from the server in the same name and hash form.
            return this.ExecuteCommand<NameHashDto>(() => this.Channel.CreateMemoryBucket(bucketName));
        }

        /// <summary>
        /// Adds the specified streaming module to the captured streaming module enum.
        /// </summary>
        /// <param name="moduleName">
        /// The name of the module that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the streaming module that was created as part of this method.
        /// </returns>
        public NameHashDto CreateStreamingMemoryModule(String moduleName)
        {
            // This returns the server-side name and hash entry for the streaming module.
            return this.ExecuteCommand<NameHashDto>(() => this.Channel.CreateStreamingMemoryModule(moduleName));
        }

        /// <summary>
        /// Adds the specified streaming category to the captured streaming category enum.
        /// </summary>
        /// <param name="categoryName">
        /// The name of the category that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the streaming category which was created as part of this method.
        /// </returns>
        public NameHashDto CreateStreamingMemoryCategory(String categoryName)
        {
            // The type argument is inferred here; the returned value is the same as in the sibling
            // methods that spell it out.
            return this.ExecuteCommand(() => this.Channel.CreateStreamingMemoryCategory(categoryName));
        }

        /// <summary>
        /// Creates a perfstats captured object.
        /// </summary>
        /// <param name="session">
        /// The telemetry session thats part of this method call.
        /// </param>
        public void CreatePerfStats(TestSession session)
        {
            // There is no return value, so a void ExecuteCommand overload is used and the caller
            // gets no confirmation payload.
            this.ExecuteCommand(() => this.Channel.CreatePerfStats(session));
        }

        /// <summary>
        /// Creates a changelist captured object.
        /// </summary>
        /// <param name="changelistNumber">
        /// The changelist number the telemetry data has been collected against.
        /// </param>
        /// <param name="session">
        /// The telemetry session thats part of this method call.
        /// </param>
        public void CreateChangelistStats(String changelistNumber, TestSession session)
        {
            // The changelist is passed as a string here, while RetrieveChangelists and
            // RetrieveLatestChangelistNumber use unsigned integers, so callers must convert it.
            this.ExecuteCommand(() => this.Channel.CreateChangelistStats(changelistNumber, session));
        }

        /// <summary>
        /// Retrieves the latest changelist captured in the database.
        /// </summary>
        /// <returns>
        /// The changelist number for the latest capture.
        /// </returns>
        public uint RetrieveLatestChangelistNumber()
        {
            // The latest changelist is returned as an unsigned integer, matching
            // RetrieveChangelists.
            return this.ExecuteCommand<uint>(() => this.Channel.RetrieveLatestChangelistNumber());
        }

        /// <summary>
        /// Retrieves the list of captured zones that exist in the specified changelist.
        /// </summary>
        /// <param name="changelistNumber">
        /// The changelist number we want to retrieve the zones for.
        /// </param>
        /// <returns>
        /// A list of dto's that represent the zones that have been captured for a given changelist.
        /// </returns>
        public NameHashDtos RetrieveChangelistZones(String changelistNumber)
        {
            // The changelist is sent as a string and passed through unparsed.
            return this.ExecuteCommand<NameHashDtos>(() => this.Channel.RetrieveChangelistZones(changelistNumber));
        }

        /// <summary>
        /// Retrieves the list of historical captured data from a changelist group for the specified criteria.
        /// </summary>
        /// <param name="changelistNumber">
        /// The changelist number we want to retrieve the zones for (this is used to find the group number).
        /// </param>
        /// <param name="zoneIdentifier">
        /// The zone identifier for the stats we are trying to retrieve.
        /// </param>
        /// <param name="maxResults">
        /// The max number of results for this query.
        /// </param>
        /// <returns>
        /// A list of dto's that represent the historical stats for a given changelist.
        /// </returns>
        public HistoricalZoneResults RetrieveHistoricalResultsForZone(String changelistNumber, String zoneIdentifier, UInt32 maxResults)
        {
            // maxResults is unsigned, so a negative limit cannot be expressed; the changelist is
            // used to locate its group.
            return this.ExecuteCommand<HistoricalZoneResults>(() => this.Channel.RetrieveHistoricalResultsForZone(changelistNumber, zoneIdentifier, maxResults));
        }

        /// <summary>
        /// Retrieves the list of captured zones that exist in the specified perfstat build.
        /// </summary>
        /// <param name="buildNumber">
        /// The perfstat build number we want to retrieve the zones for.
        /// </param>
        /// <returns>
        /// A list of dto's that represent the zones that have been captured for a given build.
        /// </returns>
        public NameHashDtos RetrievePerfStatZones(String buildNumber)
        {
            // Zones are looked up by perfstat build string rather than by changelist.
            return this.ExecuteCommand<NameHashDtos>(() => this.Channel.RetrievePerfStatZones(buildNumber));
        }

        /// <summary>
        /// Retrieves the list of historical captured data from a perfstat group for the specified criteria.
        /// </summary>
        /// <param name="buildNumber">
        /// The perfstat build number we want to retrieve the zones for.
        /// </param>
        /// <param name="zoneIdentifier">
        /// The zone identifier for the stats we are trying to retrieve.
        /// </param>
        /// <param name="maxResults">
        /// The max number of results for this query.
        /// </param>
        /// <returns>
        /// A list of dto's that represent the historical stats for a given perfstat build.
        /// </returns>
        public HistoricalZoneResults RetrievePerfStatHistoricalResultsForZone(String buildNumber, String zoneIdentifier, UInt32 maxResults)
        {
            // This mirrors RetrieveHistoricalResultsForZone but is keyed by build number.
            return this.ExecuteCommand<HistoricalZoneResults>(() => this.Channel.RetrievePerfStatHistoricalResultsForZone(buildNumber, zoneIdentifier, maxResults));
        }

        /// <summary>
        /// Retrieves the performance metrics for a given build, platform, level combination of an automated test.
        /// </summary>
        /// <param name="automatedTestNumber">
        /// The identifier of the automated test to get the data back for.
        /// </param>
        /// <param name="buildIdentifier">
        /// The label identifier for the build that data is being requested for.
        /// </param>
        /// <param name="platformIdentifier">
        /// The identifier for the platform that the data is being requested for.
        /// </param>
        /// <param name="levelIdentifier">
        /// The identifier for the level that the data is being requested for.
        /// </param>
        /// <returns>
        /// List of metric identifiers that exists for a given combination of build, platform and
        /// level within the given automated test.
        /// </returns>
        public List<String> RetrieveAutomatedTestPerformanceMetrics(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier)
        {
            // The level is a numeric identifier, while build and platform are strings.
            return this.ExecuteCommand<List<String>>(() => this.Channel.RetrieveAutomatedTestPerformanceMetrics(automatedTestNumber, buildIdentifier, platformIdentifier, levelIdentifier));
        }

        /// <summary>
        /// Retrieves captured fps stats for the specified automated test filtering by the specified draw list.
        /// </summary>
        /// <param name="automatedTestNumber">
        /// The identifier of the automated test to get the data back for.
        /// </param>
        /// <param name="buildIdentifier">
        /// The label identifier for the build that data is being requested for.
        /// </param>
        /// <param name="platformIdentifier">
        /// The identifier for the platform that the data is being requested for.
        /// </param>
        /// <param name="levelIdentifier">
        /// The identifier for the level that the data is being requested for.
        /// </param>
        /// <param name="metric">
        /// The metric identifier we want fps stats for.
        /// </param>
        /// <param name="statistic">
        /// The statistic identifier we want fps stats for.
        /// </param>
        /// <param name="drawListId">
        /// The draw list identifier to filter the fps stats by.
        /// </param>
        /// <returns>
        /// A list of fps stats for the specified metric, statistic, draw list set combination.
        /// </returns>
        public ProcessedFpsStatDtos RetreieveAutomatedTestPerformanceStats(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier, String metric, String statistic, String drawListId)
        {
            // The method name keeps the contract's spelling and must match ICaptureService to
            // satisfy the interface.
            return this.ExecuteCommand<ProcessedFpsStatDtos>(() => this.Channel.RetreieveAutomatedTestPerformanceStats(automatedTestNumber, buildIdentifier, platformIdentifier, levelIdentifier, metric, statistic, drawListId));
        }

        /// <summary>
        /// Retrieves captured performance summary stats for the specified automated test.
        /// </summary>
        /// <param name="automatedTestNumber">
        /// The identifier of the automated test to get the data back for.
        /// </param>
        /// <param name="buildIdentifier">
        /// The label identifier for the build that data is being requested for.
        /// </param>
        /// <param name="platformIdentifier">
        /// The identifier for the platform that the data is being requested for.
        /// </param>
        /// <param name="levelIdentifier">
        /// The identifier for the level that the data is being requested for.
        /// </param>
        /// <returns>
        /// A summarised object containing averaged fps and frame time values for the specified
        /// build, platform, level combination.
        /// </returns>
        public TestSessionSummary RetreieveAutomatedTestPerformanceSummary(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier)
        {
            // This name also matches the misspelled contract member, so renaming it here alone
            // breaks the interface implementation.
            return this.ExecuteCommand<TestSessionSummary>(() => this.Channel.RetreieveAutomatedTestPerformanceSummary(automatedTestNumber, buildIdentifier, platformIdentifier, levelIdentifier));
        }

        /// <summary>
        /// Retrieves all automated test results stats for a particular zone coordinate
        /// </summary>
        /// <param name="automatedTestNumber">
        /// The identifier of the automated test to get the data back for.
        /// </param>
        /// <param name="buildIdentifier">
        /// The label identifier for the build that data is being requested for.
        /// </param>
        /// <param name="platformIdentifier">
        /// The identifier for the platform that the data is being requested for.
        /// </param>
        /// <param name="levelIdentifier">
        /// The identifier for the level that the data is being requested for.
        /// </param>
        /// <param name="resolutionId">
        /// The identifier of the resolution the zone coordinate belongs to.
        /// </param>
        /// <param name="x">
        /// The x coordinate of the zone.
        /// </param>
        /// <param name="y">
        /// The y coordinate of the zone.
        /// </param>
        /// <returns>
        /// Complete collection of all captured results for the specified zone coordinate
        /// </returns>
        public TestResults RetrieveAutomatedStatsForZone(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier, Int64 resolutionId, float x, float y)
        {
            // The zone is addressed by a resolution id plus float x and y coordinates, which are
            // sent unchanged.
            return this.ExecuteCommand<TestResults>(() => this.Channel.RetrieveAutomatedStatsForZone(automatedTestNumber, buildIdentifier, platformIdentifier, levelIdentifier, resolutionId, x, y));
        }
        #endregion
    } // CaptureClient
}
