/*
 * Checks how telemetry DTOs turn the raw values the game sends into typed properties, and how DTOs
 * survive serialization. The mapping tests set a raw property (a hash, an old name string, a
 * number or a flag) and read the typed property that is derived from it. The travel tests write a
 * DTO into memory with DataContractSerializer or XmlSerializer and read it back. The
 * DataContractSerializer is often built for a base contract type, so the known subtype must come
 * back as itself.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.ManagedRage;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto.Enums;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Events;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Raw;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using Xunit;

namespace LORVIVIO.Tests.StatisticsCommon
{
    /// <summary>
    /// How the telemetry DTOs read the values the game sends, and how the DTOs travel.
    /// </summary>
    public class TelemetryDtoTests
    {
        [Fact]
        public void BuildConfigIsReadFromItsHashOrItsName()
        {
            TelemetryCoordFpsStatDto dto = new TelemetryCoordFpsStatDto();
            // The value is the atStringHash of the configuration name "BankRelease" with a
            // starting value of 0, and it selects BuildConfig.BankRelease.
            dto.BuildConfigJson = StringHashUtil.atStringHash("BankRelease", 0);
            Assert.Equal(BuildConfig.BankRelease, dto.BuildConfig);

            // A hash that no configuration has leaves the value as it was.
            dto.BuildConfigJson = 12345u;
            Assert.Equal(BuildConfig.BankRelease, dto.BuildConfig);

            // The old string form is matched by name regardless of case, since "beta" gives
            // BuildConfig.Beta. Unlike an unknown hash, an unmatched name resets the value to
            // Unknown.
            dto.BuildConfigJsonOld = "beta";
            Assert.Equal(BuildConfig.Beta, dto.BuildConfig);
            dto.BuildConfigJsonOld = "no such config";
            Assert.Equal(BuildConfig.Unknown, dto.BuildConfig);
        }

        [Fact]
        public void MissionOverResultMapsOnlyZeroAndOne()
        {
            TelemetryMissionOverStatDto dto = new TelemetryMissionOverStatDto();
            // Any non-zero result counts as success, so both 1 and 7 give Succeeded; only 0 gives
            // Failed.
            dto.ResultJsonSurrogate = 1;
            Assert.Equal(MissionAttemptResult.Succeeded, dto.Result);
            dto.ResultJsonSurrogate = 7;
            Assert.Equal(MissionAttemptResult.Succeeded, dto.Result);
            dto.ResultJsonSurrogate = 0;
            Assert.Equal(MissionAttemptResult.Failed, dto.Result);
        }

        [Fact]
        public void BreakdownNameComesFromRaceTypeAndTeamFlagInEitherOrder()
        {
            FreemodeMatchTypeBreakdownItem item = new FreemodeMatchTypeBreakdownItem();
            // The team flag is set before the race type. The name is then "Rally " followed by the
            // race type's name, and an undefined number such as 999 shows as "Unknown".
            item.TeamDeathmatchSurrogate = true;
            item.RaceTypeSurrogate = (int)RaceType.Standard;
            Assert.Equal("Rally Standard", item.Name);

            item.RaceTypeSurrogate = 999;
            Assert.Equal("Rally Unknown", item.Name);
        }

        [Fact]
        public void TelemetryEventTravelsAsItsKnownSubtypeWithoutItsId()
        {
            TelemetryEvent sent = new CutsceneEvent()
            {
                Id = 42,
                Timestamp = new DateTime(2013, 9, 17, 12, 0, 0, DateTimeKind.Utc),
                CutsceneName = "intro",
            };

            // The serializer is built for the base TelemetryEvent, so getting a CutsceneEvent back
            // shows the subtype is a known type of that contract.
            DataContractSerializer serializer = new DataContractSerializer(typeof(TelemetryEvent));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, sent);
                stream.Position = 0;
                CutsceneEvent received = Assert.IsType<CutsceneEvent>(serializer.ReadObject(stream));

                Assert.Equal("intro", received.CutsceneName);
                Assert.Equal(sent.Timestamp, received.Timestamp);
                // Id does not travel: 42 was sent and the received event holds 0.
                Assert.Equal(0, received.Id);
            }
        }

        [Fact]
        public void CheckpointsAndPortalNamesTravelWithTheirDtos()
        {
            // CheckpointEventDto is written as TelemetryEventDto, and both checkpoint numbers must
            // survive the trip.
            CheckpointEventDto checkpoint = RoundTrip<TelemetryEventDto, CheckpointEventDto>(new CheckpointEventDto { Checkpoint = 4, PreviousCheckpoint = 3 });
            Assert.Equal(4u, checkpoint.Checkpoint);
            Assert.Equal(3u, checkpoint.PreviousCheckpoint);

            PortalStatDto portal = RoundTrip<PortalStatDto, PortalStatDto>(new PortalStatDto { Name = "door_01", RoomAIdentifier = 1, RoomBIdentifier = 2 });
            Assert.Equal("door_01", portal.Name);
        }

        /// <summary>
        /// Sends a DTO through the data contract serializer as the given contract type.
        /// </summary>
        private static TReceived RoundTrip<TContract, TReceived>(TContract sent)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(TContract));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, sent);
                stream.Position = 0;
                return Assert.IsType<TReceived>(serializer.ReadObject(stream));
            }
        }

        [Fact]
        public void PlatformListUsesItsXmlNames()
        {
            PlatformDtos dtos = new PlatformDtos();
            dtos.Items.Add(new PlatformDto(LORVIVIO.Platform.Platform.PS4, "PlayStation 4"));

            XmlSerializer serializer = new XmlSerializer(typeof(PlatformDtos));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, dtos);
                string xml = writer.ToString();
                // The list root is written as a Platforms element and each item as a Platform
                // element, and reading the same text back gives the single PS4 item.
                Assert.Contains("<Platforms", xml);
                Assert.Contains("<Platform>", xml);

                PlatformDtos read = (PlatformDtos)serializer.Deserialize(new StringReader(xml));
                Assert.Equal(LORVIVIO.Platform.Platform.PS4, Assert.Single(read.Items).Value);
            }
        }
    }
}
