using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.Telemetry;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Events;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Raw;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.Telemetry;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Services
{
    /// <summary>
    /// Stores raw telemetry: the stat files that have been imported and their packets, so that an
    /// import can carry on after the last packet the server holds.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RawTelemetryService : ServiceBase, IRawTelemetryService
    {
        #region Static Member Data
        /// <summary>
        /// Serialiser of the packets' stats; knows every stat type a packet may carry.
        /// </summary>
        private static readonly DataContractSerializer s_statSerializer = new DataContractSerializer(
            typeof(TelemetryStatDto),
            typeof(TelemetryStatPacketDto).GetCustomAttributes(typeof(KnownTypeAttribute), true)
                .Cast<KnownTypeAttribute>().Select(item => item.Type));
        #endregion // Static Member Data

        #region Constructor(s)
        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="server"></param>
        public RawTelemetryService(IServer server)
            : base(server)
        {
        }
        #endregion // Constructor(s)

        #region IRawTelemetryService Implementation
        /// <summary>
        /// Latest submission date of the packets stored for the platform; null when there are none.
        /// </summary>
        public DateTime? GetMaxSubmissionDate(string platform)
        {
            LORVIVIO.Platform.Platform value = PlatformUtils.PlatformFromString(platform);
            return this.ExecuteReadOnlyCommand(locator => locator.FindAll<TelemetryStatPacket>()
                .Where(item => item.Platform.Value == value)
                .Select(item => (DateTime?)item.Date)
                .Max());
        }

        /// <summary>
        /// The earliest stat file of the platform whose packets fall within the date range; null
        /// when there is none.
        /// </summary>
        public TelemetryStatFileDto GetStatFile(DateTime startDate, DateTime endDate, string platform)
        {
            LORVIVIO.Platform.Platform value = PlatformUtils.PlatformFromString(platform);
            return this.ExecuteReadOnlyCommand(locator => ToDto(locator.FindAll<TelemetryStatFile>()
                .Where(item => item.Platform.Value == value && item.Start <= endDate && item.End >= startDate)
                .OrderBy(item => item.Start)
                .FirstOrDefault()));
        }

        /// <summary>
        /// Registers a stat file. A file is known by its path: one that is already registered is
        /// returned as it stands, so that its import carries on after its last stored packet.
        /// </summary>
        public TelemetryStatFileDto CreateStatFile(TelemetryStatFileDto dto)
        {
            return this.ExecuteCommand(locator =>
            {
                TelemetryStatFile file = locator.FindAll<TelemetryStatFile>()
                    .FirstOrDefault(item => item.FilePath == dto.FilePath);
                if (file == null)
                {
                    file = new TelemetryStatFile();
                    SetFileFromDto(locator, file, dto);
                    locator.Save(file);
                }
                return ToDto(file);
            });
        }

        /// <summary>
        /// Sets the stat file's fields from the passed in dto.
        /// </summary>
        public void UpdateStatFile(String id, TelemetryStatFileDto dto)
        {
            this.ExecuteCommand(locator =>
            {
                TelemetryStatFile file = GetFile(locator, id);
                SetFileFromDto(locator, file, dto);
                locator.Update(file);
            });
        }

        /// <summary>
        /// Highest index of the packets stored for the stat file; -1 when none is stored yet, so
        /// that every packet of the file (the first has index 0) lies past it.
        /// </summary>
        public long GetMaxPacketIdx(String id)
        {
            return this.ExecuteReadOnlyCommand(locator =>
            {
                long fileId = GetFile(locator, id).Id;
                return locator.FindAll<TelemetryStatPacket>()
                    .Where(item => item.StatFile.Id == fileId)
                    .Select(item => (long?)item.PacketIdx)
                    .Max() ?? -1;
            });
        }

        /// <summary>
        /// Stores a packet with its stats under the stat file, and widens the file's packet count,
        /// dates and platform to take it in.
        /// </summary>
        public void CreateStatPacket(String id, TelemetryStatPacketDto dto)
        {
            this.ExecuteCommand(locator =>
            {
                TelemetryStatFile file = GetFile(locator, id);
                TelemetryStatPacket packet = new TelemetryStatPacket();
                packet.StatFile = file;
                packet.PacketIdx = dto.PacketIdx;
                packet.Date = dto.Date;
                packet.GamerId = dto.GamerId;
                packet.BuildId = dto.BuildId;
                packet.Platform = GetPlatform(locator, dto.Platform);
                packet.LevelId = dto.LevelId;
                packet.AttemptIdentifier = dto.AttemptIdentifier;
                packet.MultiplayerSessionId = dto.MultiplayerSessionId;
                packet.Stats = new List<TelemetryStat>();
                foreach (TelemetryStatDto statDto in dto.TelemetryStats ?? new List<TelemetryStatDto>())
                {
                    TelemetryStat stat = new TelemetryStat();
                    stat.Packet = packet;
                    stat.Timestamp = statDto.Timestamp;
                    stat.Metric = statDto.Metric;
                    stat.StatType = statDto.GetType().Name;
                    stat.Data = Serialise(statDto);
                    packet.Stats.Add(stat);
                }
                locator.Save(packet);

                file.PacketCount = (file.PacketCount ?? 0) + 1;
                file.Start = (file.Start.HasValue && file.Start.Value <= dto.Date) ? file.Start : dto.Date;
                file.End = (file.End.HasValue && file.End.Value >= dto.Date) ? file.End : dto.Date;
                file.Platform = packet.Platform;
                locator.Update(file);
            });
        }

        /// <summary>
        /// The stats of one gamer's session as events, in time order. A multiplayer session is
        /// the packets' multiplayer session id; a single player one their mission attempt.
        /// </summary>
        public TelemetryEventDtos RetrieveSessionSummary(String gameType, Int64 gamerId, Int64 sessionId)
        {
            GameType type;
            if (!Enum.TryParse<GameType>(gameType, true, out type))
            {
                throw new WebFaultException<String>(
                    String.Format("Unknown game type '{0}'.", gameType), HttpStatusCode.BadRequest);
            }

            ulong session = (ulong)sessionId;
            return this.ExecuteReadOnlyCommand(locator =>
            {
                IQueryable<TelemetryStat> stats = locator.FindAll<TelemetryStat>()
                    .Where(item => item.Packet.GamerId == gamerId);
                stats = (type == GameType.MultiPlayer) ?
                    stats.Where(item => item.Packet.MultiplayerSessionId == session) :
                    stats.Where(item => item.Packet.AttemptIdentifier == session);

                TelemetryEventDtos events = new TelemetryEventDtos();
                foreach (TelemetryStat stat in stats.OrderBy(item => item.Timestamp).ToList())
                {
                    events.Items.Add(ToEvent(stat));
                }
                return events;
            });
        }
        #endregion // IRawTelemetryService Implementation

        #region Private Methods
        /// <summary>
        /// The stat file with the given id; a fault when there is none.
        /// </summary>
        private static TelemetryStatFile GetFile(IRepositoryLocator locator, String id)
        {
            long fileId;
            TelemetryStatFile file = long.TryParse(id, out fileId) ? locator.GetById<TelemetryStatFile>(fileId) : null;
            if (file == null)
            {
                throw new WebFaultException<String>(
                    String.Format("Telemetry stat file with id '{0}' doesn't exist.", id), HttpStatusCode.NotFound);
            }
            return file;
        }

        /// <summary>
        /// The stored reference of a platform, made when it is not stored yet.
        /// </summary>
        private static EnumReference<LORVIVIO.Platform.Platform> GetPlatform(IRepositoryLocator locator, LORVIVIO.Platform.Platform platform)
        {
            IEnumRepository<LORVIVIO.Platform.Platform> platformRepo = (IEnumRepository<LORVIVIO.Platform.Platform>)
                locator.GetRepository<EnumReference<LORVIVIO.Platform.Platform>>();
            return platformRepo.GetByValue(platform);
        }

        private static void SetFileFromDto(IRepositoryLocator locator, TelemetryStatFile file, TelemetryStatFileDto dto)
        {
            file.FilePath = dto.FilePath;
            file.Start = dto.Start;
            file.End = dto.End;
            file.PacketCount = dto.PacketCount;
            file.SubmissionCount = dto.SubmissionCount;
            file.Platform = GetPlatform(locator, dto.Platform);
        }

        private static TelemetryStatFileDto ToDto(TelemetryStatFile file)
        {
            if (file == null)
            {
                return null;
            }

            TelemetryStatFileDto dto = new TelemetryStatFileDto();
            dto.Id = file.Id;
            dto.FilePath = file.FilePath;
            dto.Start = file.Start;
            dto.End = file.End;
            dto.PacketCount = file.PacketCount;
            dto.SubmissionCount = file.SubmissionCount;
            dto.Platform = (file.Platform != null) ? file.Platform.Value : default(LORVIVIO.Platform.Platform);
            return dto;
        }

        private static String Serialise(TelemetryStatDto stat)
        {
            using (StringWriter writer = new StringWriter())
            {
                using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(writer))
                {
                    s_statSerializer.WriteObject(xmlWriter, stat);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// The event of a stored stat: a positional event for a stat with a location, a mission
        /// event for a mission stat.
        /// </summary>
        private static TelemetryEventDto ToEvent(TelemetryStat stat)
        {
            TelemetryStatDto statDto;
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new StringReader(stat.Data)))
            {
                statDto = (TelemetryStatDto)s_statSerializer.ReadObject(reader);
            }

            TelemetryEventDto result;
            IHasLocationDto located = statDto as IHasLocationDto;
            TelemetryMissionStatDto mission = statDto as TelemetryMissionStatDto;
            if (located != null && located.Location != null)
            {
                result = new PositionalEventDto() { Location = located.Location };
            }
            else if (mission != null)
            {
                result = new MissionEventDto() { MissionName = mission.MissionIdentifier };
            }
            else
            {
                result = new TelemetryEventDto();
            }
            result.Timestamp = stat.Timestamp;
            result.Metric = new TelemetryMetricDto(stat.Metric, stat.Metric.ToString());
            return result;
        }
        #endregion // Private Methods
    } // RawTelemetryService
} // LORVIVIO.Statistics.Server.Services namespace
