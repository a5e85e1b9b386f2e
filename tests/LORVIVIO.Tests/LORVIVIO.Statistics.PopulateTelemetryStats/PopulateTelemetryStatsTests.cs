using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Client.ServiceClients;
using LORVIVIO.Statistics.Common.Dto.Telemetry;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Events;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Raw;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Services;
using LORVIVIO.Tests.StatisticsConsole;
using LORVIVIO.Tests.StatsServer;
using Xunit;

namespace LORVIVIO.Tests.PopulateTelemetryStats
{
    /// <summary>
    /// Runs the telemetry import program against the statistics server's web server stand-in, each as its own
    /// process, on a copy of toolsroot/ whose default statistics server ("iis") and its Vertica server are at free ports
    /// (the statistics console's site, with the bug tracker stand-in the asset sync logs in to); and the raw telemetry
    /// service's refusals.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class PopulateTelemetryStatsTests
    {
        /// <summary>
        /// A telemetry stat file of the given number of packets, each one minute after the last and holding a
        /// positional stat and a mission stat, all of one gamer's multiplayer session.
        /// </summary>
        private static void WritePackets(string filename, int count, long gamerId, ulong sessionId)
        {
            List<TelemetryStatPacketDto> packets = new List<TelemetryStatPacketDto>();
            DateTime start = new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Utc);
            for (int i = 0; i < count; ++i)
            {
                TelemetryStatPacketDto packet = new TelemetryStatPacketDto
                {
                    Date = start.AddMinutes(i), GamerId = gamerId, BuildId = 7, LevelId = 1,
                    Platform = LORVIVIO.Platform.Platform.PS3, MultiplayerSessionId = sessionId,
                    TelemetryStats = new List<TelemetryStatDto>(),
                };
                packet.TelemetryStats.Add(new TelemetryCoordStatDto { Timestamp = packet.Date, Location = new Vector3f(i, 2, 3) });
                packet.TelemetryStats.Add(new TelemetryMissionStatDto { Timestamp = packet.Date.AddSeconds(1), MissionIdentifier = "heist1" });
                packets.Add(packet);
            }
            using (Stream stream = File.Create(filename))
            {
                new DataContractSerializer(typeof(List<TelemetryStatPacketDto>)).WriteObject(stream, packets);
            }
        }

        private static string Import(StatisticsSite site, string options, string file)
        {
            string log;
            int exitCode = site.Run("LORVIVIO.Statistics.PopulateTelemetryStats.exe", options + "-p PS3 -f \"" + file + "\"", out log);
            Assert.True(exitCode == 0, log);
            return log;
        }

        [Fact]
        public void ImportSyncsTheAssetsStoresTheFileAndItsPacketsAndASecondRunSendsOnlyThePacketsPastTheLast()
        {
            OwnThread.Run(() =>
            {
                using (StatisticsSite site = new StatisticsSite())
                {
                    long gamerId = new Random().Next(1, int.MaxValue);
                    string packets = Path.Combine(site.Root, "packets.xml");

                    // Without -n the branch's assets are synced first: its weapons, vehicle (with its pack's stats) and
                    // cutscenes (tb_excluded left out) and the bug tracker's mission with its checkpoint reach the server.
                    WritePackets(packets, 3, gamerId, 900);
                    string log = Import(site, "", packets);
                    Assert.Contains("Sent 3 telemetry packets", log);
                    Assert.True(site.Count("Weapon") > 0, log);
                    Assert.DoesNotContain("exception while syncing vehicles", log);
                    Assert.True(site.Count("Vehicle") == 1, log);
                    Assert.True(site.Count("Cutscene") == 2, log);
                    using (GameAssetClient assets = new GameAssetClient(new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "GameAsset.svc")), false))
                    {
                        IMission mission = assets.GetMissions().Single();
                        Assert.Equal("PRO1", mission.MissionId);
                        Assert.Equal("Start", mission.Checkpoints.Single().Name);
                    }

                    // The file has grown by two packets: the second run carries on after the last one stored.
                    WritePackets(packets, 5, gamerId, 900);
                    log = Import(site, "-n ", packets);
                    Assert.Contains("Sent 2 telemetry packets", log);

                    using (ChannelFactory<IRawTelemetryService> factory = new ChannelFactory<IRawTelemetryService>(
                        new BasicHttpBinding(), new EndpointAddress(new Uri(site.Address, "RawTelemetry.svc"))))
                    {
                        IRawTelemetryService service = factory.CreateChannel();
                        // The file is known by its path: registering it again gives the stored one.
                        TelemetryStatFileDto stored = service.CreateStatFile(new TelemetryStatFileDto { FilePath = packets });
                        Assert.Equal(5u, stored.PacketCount);
                        Assert.Equal(LORVIVIO.Platform.Platform.PS3, stored.Platform);
                        Assert.Equal(new DateTime(2026, 1, 2, 10, 4, 0), stored.End.Value);
                        Assert.Equal(4, service.GetMaxPacketIdx(stored.Id.ToString()));

                        TelemetryEventDtos events = service.RetrieveSessionSummary("MultiPlayer", gamerId, 900);
                        Assert.Equal(10, events.Items.Count);
                        Assert.Equal(3f, Assert.IsType<PositionalEventDto>(events.Items[0]).Location.Z);
                        Assert.Equal("heist1", Assert.IsType<MissionEventDto>(events.Items[1]).MissionName);
                    }
                }
            });
        }

        [Fact]
        public void PacketsOfAnUnknownStatFileAndSessionsOfAnUnknownGameTypeAreRefused()
        {
            OwnThread.Run(() =>
            {
                RawTelemetryService service = new RawTelemetryService(GameAssetServiceTests.Server());
                // A file with no packets yet lies before its first packet (index 0).
                TelemetryStatFileDto file = service.CreateStatFile(new TelemetryStatFileDto { FilePath = Path.GetRandomFileName() });
                Assert.Equal(-1, service.GetMaxPacketIdx(file.Id.ToString()));

                WebFaultException<string> fault = Assert.Throws<WebFaultException<string>>(
                    () => service.CreateStatPacket((file.Id + 1000000).ToString(), new TelemetryStatPacketDto()));
                Assert.Equal(HttpStatusCode.NotFound, fault.StatusCode);
                fault = Assert.Throws<WebFaultException<string>>(() => service.RetrieveSessionSummary("Coop", 1, 1));
                Assert.Equal(HttpStatusCode.BadRequest, fault.StatusCode);
            });
        }
    }
}
