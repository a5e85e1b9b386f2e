using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.Telemetry;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Client.Common
{
    /// <summary>
    /// Service that brings telemetry stat files up to date on the stats server: it finds the stat
    /// file for a platform and date range and sends the packets the server does not have yet.
    /// </summary>
    public class TelemetrySyncService
    {
        #region Public Methods
        /// <summary>
        /// Syncs the telemetry submitted since the server's latest submission for the platform
        /// (or all platforms when null), going back at most maxHours.
        /// </summary>
        public void SyncRequiredTelemetry(TELLAVOPlatform? platform, uint maxHours)
        {
            DateTime end = DateTime.UtcNow;
            DateTime earliest = end.AddHours(-(double)maxHours);
            foreach (TELLAVOPlatform p in Platforms(platform))
            {
                DateTime? last;
                using (RawTelemetryClient client = new RawTelemetryClient())
                {
                    last = client.GetMaxSubmissionDate(p.ToString());
                }
                DateTime start = (last.HasValue && last.Value > earliest) ? last.Value : earliest;
                SyncTelemetryForDateRange(start, end, p);
            }
        }

        /// <summary>
        /// Syncs the telemetry stat files the server holds for the date range and platform (or all
        /// platforms when null).
        /// </summary>
        public void SyncTelemetryForDateRange(DateTime startDate, DateTime endDate, TELLAVOPlatform? platform)
        {
            foreach (TELLAVOPlatform p in Platforms(platform))
            {
                TelemetryStatFileDto file;
                using (RawTelemetryClient client = new RawTelemetryClient())
                {
                    file = client.GetStatFile(startDate, endDate, p.ToString());
                }
                if (file == null || String.IsNullOrEmpty(file.FilePath) || !File.Exists(file.FilePath))
                {
                    LORVIVIO.Base.Logging.Log.Log__Message("No telemetry stat file for {0} between {1} and {2}.", p, startDate, endDate);
                    continue;
                }
                SendPackets(file, ReadPackets(file.FilePath));
            }
        }

        /// <summary>
        /// Reads a telemetry stat file (a serialised list of packets), registers it with the
        /// server and sends the packets the server does not have yet.
        /// </summary>
        public void ProcessTelemetryFile(String filename, TELLAVOPlatform platform)
        {
            LORVIVIO.Base.Logging.Log.Log__Message("Processing telemetry file {0} for {1}.", filename, platform);
            IList<TelemetryStatPacketDto> packets = ReadPackets(filename);
            TelemetryStatFileDto file = new TelemetryStatFileDto();
            file.FilePath = filename;
            if (packets.Any())
            {
                file.Start = packets.Min(item => item.Date);
                file.End = packets.Max(item => item.Date);
            }
            using (RawTelemetryClient client = new RawTelemetryClient())
            {
                file = client.CreateStatFile(file);
            }
            SendPackets(file, packets);
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// The given platform, or every known platform when none is given.
        /// </summary>
        private static IEnumerable<TELLAVOPlatform> Platforms(TELLAVOPlatform? platform)
        {
            if (platform.HasValue)
            {
                return new TELLAVOPlatform[] { platform.Value };
            }
            return Enum.GetValues(typeof(TELLAVOPlatform)).Cast<TELLAVOPlatform>()
                .Where(item => item != TELLAVOPlatform.Unknown);
        }

        /// <summary>
        /// Reads the packets of a telemetry stat file, numbering them by their place in the file.
        /// </summary>
        private static IList<TelemetryStatPacketDto> ReadPackets(String filename)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(List<TelemetryStatPacketDto>));
            List<TelemetryStatPacketDto> packets;
            using (Stream stream = File.OpenRead(filename))
            {
                packets = (List<TelemetryStatPacketDto>)serializer.ReadObject(stream);
            }
            for (int i = 0; i < packets.Count; ++i)
            {
                packets[i].PacketIdx = (uint)i;
            }
            return packets;
        }

        /// <summary>
        /// Sends the packets past the server's highest packet index for the file.
        /// </summary>
        private static void SendPackets(TelemetryStatFileDto file, IEnumerable<TelemetryStatPacketDto> packets)
        {
            String id = file.Id.ToString();
            using (RawTelemetryClient client = new RawTelemetryClient())
            {
                long maxIdx = client.GetMaxPacketIdx(id);
                int sent = 0;
                foreach (TelemetryStatPacketDto packet in packets.Where(item => item.PacketIdx > maxIdx))
                {
                    client.CreateStatPacket(id, packet);
                    ++sent;
                }
                LORVIVIO.Base.Logging.Log.Log__Message("Sent {0} telemetry packets for stat file {1}.", sent, id);
            }
        }
        #endregion // Private Methods
    } // TelemetrySyncService
} // LORVIVIO.Statistics.Client.Common
