using System;
using LORVIVIO.Statistics.Common.Dto.Telemetry;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Events;
using System.ServiceModel;

namespace LORVIVIO.Statistics.Common.ServiceContract
{
    /// <summary>
    /// Contract of the statistics server's RawTelemetry service.
    /// </summary>
    [ServiceContract]
    public interface IRawTelemetryService
    {
        #region Methods
        /// <summary>
        /// Returns null when the service has no date for the platform, so callers must handle the
        /// nullable result.
        /// </summary>
        [OperationContract]
        DateTime? GetMaxSubmissionDate(string platform);

        /// <summary>
        /// Get a telemetry stat file for a specified date range and platform.
        /// </summary>
        [OperationContract]
        TelemetryStatFileDto GetStatFile(DateTime startDate, DateTime endDate, string platform);

        /// <summary>
        /// Create a telemetry stat file.
        /// </summary>
        [OperationContract]
        TelemetryStatFileDto CreateStatFile(TelemetryStatFileDto dto);

        /// <summary>
        /// Updates a stat file based on a new passed in packet
        /// </summary>
        [OperationContract]
        void UpdateStatFile(String id, TelemetryStatFileDto dto);

        /// <summary>
        /// Get maximum packet index for telemetry stat file.
        /// </summary>
        [OperationContract]
        long GetMaxPacketIdx(String id);

        /// <summary>
        /// Create a single telemetry packet self describing
        /// </summary>
        [OperationContract]
        void CreateStatPacket(String id, TelemetryStatPacketDto dto);

        /// <summary>
        /// Session summaries are keyed by game type, gamer id and session id together; all three
        /// are passed through unchanged.
        /// </summary>
        [OperationContract]
        TelemetryEventDtos RetrieveSessionSummary(String gameType, Int64 gamerId, Int64 sessionId);
        #endregion // Methods
    } // IRawTelemetryService
} // LORVIVIO.Statistics.Common.ServiceContract namespace
