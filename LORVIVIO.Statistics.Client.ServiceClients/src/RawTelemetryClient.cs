using System;
using System.ServiceModel.Channels;
using LORVIVIO.Statistics.Common.Dto.Telemetry;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Events;

namespace LORVIVIO.Statistics.Client.ServiceClients
{

    /// <summary>
    /// Client proxy for the raw telemetry service. Each member forwards one call to the channel
    /// through ExecuteCommand, so all errors pass through the shared wrapper instead of reaching
    /// the caller straight from the channel.
    /// </summary>
    public class RawTelemetryClient : ClientBaseEx<IRawTelemetryService>, IRawTelemetryService
    {
        #region Constructor
        public RawTelemetryClient()
            : base()
        {
        }

        /// <summary>
        /// When displayMessageBox is set, the base wrapper is asked to show failures in a message
        /// box as well as handle them.
        /// </summary>
        public RawTelemetryClient(bool displayMessageBox)
            : base(displayMessageBox)
        {

        }
        #endregion // Constructor

        #region  IRawTelemetryService Members

        /// <summary>
        /// Returns null when the service has no date for the platform, so callers must handle the
        /// nullable result.
        /// </summary>
        public DateTime? GetMaxSubmissionDate(string platform)
        {
            return ExecuteCommand<DateTime?>(() => Channel.GetMaxSubmissionDate(platform));
        }

        /// <summary>
        /// Get a telemetry stat file for a specified date range and platform.
        /// </summary>
        public TelemetryStatFileDto GetStatFile(DateTime startDate, DateTime endDate, string platform)
        {
            return ExecuteCommand<TelemetryStatFileDto>(()=>Channel.GetStatFile(startDate, endDate, platform));
        }

        /// <summary>
        /// Create a telemetry stat file.
        /// </summary>
        public TelemetryStatFileDto CreateStatFile(TelemetryStatFileDto dto)
        {
            return ExecuteCommand<TelemetryStatFileDto>(()=>Channel.CreateStatFile(dto));
        }

        /// <summary>
        /// Updates a stat file based on a new passed in packet
        /// </summary>
        public void UpdateStatFile(String id, TelemetryStatFileDto dto)
        {
            ExecuteCommand(()=>Channel.UpdateStatFile(id, dto));
        }

        /// <summary>
        /// Get maximum packet index for telemetry stat file.
        /// </summary>
        public long GetMaxPacketIdx(String id)
        {
            // The packet index returned here is what callers compare against before adding packets
            // with CreateStatPacket.
            return ExecuteCommand<long>(()=>Channel.GetMaxPacketIdx(id));
        }

        /// <summary>
        /// Create a single telemetry packet self describing
        /// </summary>
        public void CreateStatPacket(String id, TelemetryStatPacketDto dto)
        {
            ExecuteCommand(()=>Channel.CreateStatPacket(id, dto));
        }

        /// <summary>
        /// Session summaries are keyed by game type, gamer id and session id together; all three
        /// are passed through unchanged.
        /// </summary>
        public TelemetryEventDtos RetrieveSessionSummary(String gameType, Int64 gamerId, Int64 sessionId)
        {
            return ExecuteCommand<TelemetryEventDtos>(()=>Channel.RetrieveSessionSummary(gameType, gamerId, sessionId));
        }
        #endregion // IRawTelemetryService Members
    }
}
