/*
 * Tests for the game asset service's bulk updates of shop items, missions and ranks against the
 * shared test database. Call hosts the service on a free loopback port, hands the test a channel
 * from a ChannelFactory and closes the host afterwards. The mission test calls a GameAssetService
 * instance directly, with no host. Names carry a fresh GUID so each run finds only its own rows
 * among those left by earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.GameAssets;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Services;
using Xunit;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// The game asset service's submissions of missions, shop items and ranks, hosted on 127.0.0.1 over the
    /// MariaDB database of the toolsroot's "iis" statistics server.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class GameAssetUpdateTests
    {
        /// <summary>
        /// Each call builds its own host, port and factory. Disposing the factory closes the
        /// channel given to the body before the finally block closes the host.
        /// </summary>
        private static void Call(Action<IGameAssetService> body)
        {
            OwnThread.Run(() =>
            {
                IServer server = GameAssetServiceTests.Server();
                Uri address = GameAssetServiceTests.FreeAddress("GameAsset.svc");
                // BuildServiceTests.Open is used because the Open in GameAssetServiceTests is
                // private to that class.
                ServiceHost host = BuildServiceTests.Open<IGameAssetService>(new GameAssetService(server), address);
                try
                {
                    using (ChannelFactory<IGameAssetService> factory = new ChannelFactory<IGameAssetService>(new BasicHttpBinding(), new EndpointAddress(address)))
                    {
                        body(factory.CreateChannel());
                    }
                }
                finally
                {
                    host.Close();
                }
            });
        }

        [Fact]
        public void ShopItemsResubmittedByHashAreUpdatedNotAdded()
        {
            Call(service =>
            {
                string name = "ITEM_" + Guid.NewGuid().ToString("N");
                service.UpdateShopItems(new List<ShopItem> { new ShopItem(name, "Jacket", "Clothes", "Torso") });
                // The second submission reuses the game name with a new friendly name and
                // subcategory, and the test expects it to replace the first item instead of adding
                // another.
                service.UpdateShopItems(new List<ShopItem> { new ShopItem(name, "Leather Jacket", "Clothes", "Outer") });

                // Single fails if two items with this name were stored, so it checks both the
                // update and that no duplicate was added.
                ShopItem stored = service.GetShopItems().Single(item => item.GameName == name);
                Assert.Equal("Leather Jacket", stored.FriendlyName);
                Assert.Equal("Outer", stored.SubCategory);
            });
        }

        [Fact]
        public void ResubmittedMissionKeepsCheckpointsNotSentAsOutOfBugstar()
        {
            OwnThread.Run(() =>
            {
                // Here the service runs in process, with no host or channel, so its methods are
                // called directly.
                GameAssetService service = new GameAssetService(GameAssetServiceTests.Server());
                string name = "mission_" + Guid.NewGuid().ToString("N");
                service.UpdateMissions(Missions(name, "start", "escape"));
                // The second submission sends only "opening", at index 0; "escape", which was at
                // index 1 in the first submission, is not sent again.
                service.UpdateMissions(Missions(name, "opening"));

                IMission stored = service.GetMissions().Cast<IMission>().Single(item => item.Name == name);
                Assert.Equal(MissionCategory.Other, stored.Category);
                // The stored list is the resent "opening", which replaces "start" at index 0,
                // followed by the kept "escape". InBugstar is true for the resent checkpoint and
                // false for the kept one.
                Assert.Equal(new[] { "opening", "escape" }, stored.Checkpoints.Select(item => item.Name));
                Assert.Equal(new[] { true, false }, stored.Checkpoints.Select(item => item.InBugstar));
            });
        }

        private static MissionCollection Missions(string name, params string[] checkpoints)
        {
            // MissionId is set to the name, so both submissions refer to the same mission.
            Mission mission = new Mission(name) { MissionId = name, Category = MissionCategory.Other, Singleplayer = true };
            // Each checkpoint's Index is its position in the argument list, so Missions(name, "a",
            // "b") puts "a" at 0 and "b" at 1. The cast makes the list's element type
            // IMissionCheckpoint.
            mission.Checkpoints = checkpoints.Select((checkpoint, index) => (IMissionCheckpoint)new MissionCheckpoint(checkpoint) { Index = (uint)index }).ToList();
            MissionCollection missions = new MissionCollection();
            missions.Add(mission);
            return missions;
        }

        [Fact]
        public void EmptyRankSubmissionIsRefused()
        {
            // An empty rank list must come back as a fault over the wire.
            Call(service => Assert.ThrowsAny<FaultException>(() => service.UpdateRanks(new List<Rank>())));
        }
    }
}
