using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Model.Statistics.Captures.Historical;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Processed;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's Capture service.
    /// </summary>
    [ServiceContract]
    public interface ICaptureService
    {
        #region Methods
        /// <summary>
        /// Retrieves the list of changelists available to query captured stats for.
        /// </summary>
        /// <returns>
        /// A enumerable object containing all captured changelist
        /// numbers.
        /// </returns>
        [OperationContract]
        IEnumerable<uint> RetrieveChangelists();

        /// <summary>
        /// Retrieves the list of perfstat builds available to query captured stats for.
        /// </summary>
        /// <returns>
        /// A enumerable object containing all perfstat build numbers.
        /// </returns>
        [OperationContract]
        IEnumerable<string> RetrievePerfstatBuilds();

        /// <summary>
        /// Adds the specified zone to the captured zone enum.
        /// </summary>
        /// <param name="zoneName">
        /// The name of the zone that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the zone created as part of this method.
        /// </returns>
        [OperationContract]
        NameHashDto CreateZone(String zoneName);

        /// <summary>
        /// Adds the specified cpu set to the captured cpu set enum.
        /// </summary>
        /// <param name="setName">
        /// The name of the set that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the cpu set created as part of this method.
        /// </returns>
        [OperationContract]
        NameHashDto CreateCpuSet(String setName);

        /// <summary>
        /// Adds the specified cpu metric to the captured cpu metric enum.
        /// </summary>
        /// <param name="metricName">
        /// The name of the metric that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the cpu metric created as part of this method.
        /// </returns>
        [OperationContract]
        NameHashDto CreateCpuMetric(String metricName);

        /// <summary>
        /// Adds the specified thread name to the captured thread name enum.
        /// </summary>
        /// <param name="name">
        /// The name of thread that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the thread created as part of this method.
        /// </returns>
        [OperationContract]
        NameHashDto CreateThreadName(String name);

        /// <summary>
        /// Adds the specified memory bucket to the captured memory bucket enum.
        /// </summary>
        /// <param name="bucketName">
        /// The name of the bucket that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the memory bucket created as part of this method.
        /// </returns>
        [OperationContract]
        NameHashDto CreateMemoryBucket(String bucketName);

        /// <summary>
        /// Adds the specified streaming module to the captured streaming module enum.
        /// </summary>
        /// <param name="moduleName">
        /// The name of the module that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the streaming module that was created as part of this method.
        /// </returns>
        [OperationContract]
        NameHashDto CreateStreamingMemoryModule(String moduleName);

        /// <summary>
        /// Adds the specified streaming category to the captured streaming category enum.
        /// </summary>
        /// <param name="categoryName">
        /// The name of the category that should be added to the server.
        /// </param>
        /// <returns>
        /// A dto representing the streaming category which was created as part of this method.
        /// </returns>
        [OperationContract]
        NameHashDto CreateStreamingMemoryCategory(String categoryName);

        /// <summary>
        /// Creates a perfstats captured object.
        /// </summary>
        /// <param name="session">
        /// The telemetry session thats part of this method call.
        /// </param>
        [OperationContract]
        void CreatePerfStats(TestSession session);

        /// <summary>
        /// Creates a changelist captured object.
        /// </summary>
        /// <param name="changelistNumber">
        /// The changelist number the telemetry data has been collected against.
        /// </param>
        /// <param name="session">
        /// The telemetry session thats part of this method call.
        /// </param>
        [OperationContract]
        void CreateChangelistStats(String changelistNumber, TestSession session);

        /// <summary>
        /// Retrieves the latest changelist captured in the database.
        /// </summary>
        /// <returns>
        /// The changelist number for the latest capture.
        /// </returns>
        [OperationContract]
        uint RetrieveLatestChangelistNumber();

        /// <summary>
        /// Retrieves the list of captured zones that exist in the specified changelist.
        /// </summary>
        /// <param name="changelistNumber">
        /// The changelist number we want to retrieve the zones for.
        /// </param>
        /// <returns>
        /// A list of dto's that represent the zones that have been captured for a given changelist.
        /// </returns>
        [OperationContract]
        NameHashDtos RetrieveChangelistZones(String changelistNumber);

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
        [OperationContract]
        HistoricalZoneResults RetrieveHistoricalResultsForZone(String changelistNumber, String zoneIdentifier, UInt32 maxResults);

        /// <summary>
        /// Retrieves the list of captured zones that exist in the specified perfstat build.
        /// </summary>
        /// <param name="buildNumber">
        /// The perfstat build number we want to retrieve the zones for.
        /// </param>
        /// <returns>
        /// A list of dto's that represent the zones that have been captured for a given build.
        /// </returns>
        [OperationContract]
        NameHashDtos RetrievePerfStatZones(String buildNumber);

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
        [OperationContract]
        HistoricalZoneResults RetrievePerfStatHistoricalResultsForZone(String buildNumber, String zoneIdentifier, UInt32 maxResults);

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
        [OperationContract]
        List<String> RetrieveAutomatedTestPerformanceMetrics(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier);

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
        [OperationContract]
        ProcessedFpsStatDtos RetreieveAutomatedTestPerformanceStats(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier, String metric, String statistic, String drawListId);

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
        [OperationContract]
        TestSessionSummary RetreieveAutomatedTestPerformanceSummary(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier);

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
        [OperationContract]
        TestResults RetrieveAutomatedStatsForZone(String automatedTestNumber, String buildIdentifier, String platformIdentifier, UInt32 levelIdentifier, Int64 resolutionId, float x, float y);
        #endregion // Methods
    } // ICaptureService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
