/*
 * Hosts the build, level, vehicle, map section and archetype services in-process over one IServer,
 * each on a free local address, and calls them through WCF channels. WithServices opens every
 * host, passes the body channels to the first three, and closes all hosts afterwards even if the
 * body throws. The section and archetype addresses are kept in static fields so that tests can
 * open their own channels to them. Tests give every asset a fresh NewHash identifier, which lets
 * them share the database with other runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.ServiceContract;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Services;
using Xunit;

namespace LORVIVIO.Tests.StatsServer
{
    /// <summary>
    /// The build service, and the vehicle service beside it, hosted on 127.0.0.1 over the MariaDB
    /// database of the toolsroot's "iis" statistics server.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class BuildServiceTests
    {
        #region Set-up
        /// <summary>
        /// Where the map section service of the running test listens.
        /// </summary>
        private static Uri s_sectionAddress;

        /// <summary>
        /// Where the archetype service of the running test listens.
        /// </summary>
        private static Uri s_archetypeAddress;

        /// <summary>
        /// Hosts one service instance on the given address with a basic HTTP endpoint for
        /// TContract. Hosts compare host names exactly, include exception details in faults and
        /// have the help page turned off. Returns the opened host; the caller closes it.
        /// </summary>
        internal static ServiceHost Open<TContract>(ServiceBase service, Uri address)
        {
            ServiceHost host = new ConfigServiceHost(service, address);
            host.AddServiceEndpoint(typeof(TContract), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, address);
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            debug.IncludeExceptionDetailInFaults = true;
            debug.HttpHelpPageEnabled = false;
            host.Open();
            return host;
        }

        /// <summary>
        /// Hosts the build, level and vehicle services and runs the body with a channel to each.
        /// </summary>
        private static void WithServices(Action<IBuildService, ILevelService, IVehicleService> body)
        {
            OwnThread.Run(() =>
            {
                // All five services share this one server object.
                IServer server = GameAssetServiceTests.Server();
                Uri buildAddress = GameAssetServiceTests.FreeAddress("Build.svc");
                Uri levelAddress = GameAssetServiceTests.FreeAddress("Level.svc");
                Uri vehicleAddress = GameAssetServiceTests.FreeAddress("Vehicle.svc");
                // The static addresses are assigned while the hosts are built, so they are set
                // before the body runs.
                ServiceHost[] hosts =
                {
                    Open<IBuildService>(new BuildService(server), buildAddress),
                    Open<ILevelService>(new LevelService(server), levelAddress),
                    Open<IVehicleService>(new VehicleService(server), vehicleAddress),
                    Open<IMapSectionService>(new MapSectionService(server), s_sectionAddress = GameAssetServiceTests.FreeAddress("MapSection.svc")),
                    Open<IArchetypeService>(new ArchetypeService(server), s_archetypeAddress = GameAssetServiceTests.FreeAddress("Archetype.svc")),
                };
                // The finally block closes the hosts even when an assertion in the body fails.
                try
                {
                    using (ChannelFactory<IBuildService> builds = new ChannelFactory<IBuildService>(new BasicHttpBinding(), new EndpointAddress(buildAddress)))
                    using (ChannelFactory<ILevelService> levels = new ChannelFactory<ILevelService>(new BasicHttpBinding(), new EndpointAddress(levelAddress)))
                    using (ChannelFactory<IVehicleService> vehicles = new ChannelFactory<IVehicleService>(new BasicHttpBinding(), new EndpointAddress(vehicleAddress)))
                    {
                        body(builds.CreateChannel(), levels.CreateChannel(), vehicles.CreateChannel());
                    }
                }
                finally
                {
                    foreach (ServiceHost host in hosts)
                    {
                        host.Close();
                    }
                }
            });
        }

        /// <summary>
        /// A fresh numeric identifier, as asset hashes are.
        /// </summary>
        private static string NewHash()
        {
            // Masking with 0x7fffffff clears the top bit, so the value parses both as a uint and
            // as a long. Example: a hash of -1 casts to 0xFFFFFFFF, masks to 0x7FFFFFFF and prints
            // as "2147483647".
            return ((uint)Guid.NewGuid().GetHashCode() & 0x7fffffff).ToString();
        }
        #endregion // Set-up

        /// <summary>
        /// Puts two builds one after the other and checks that the latest-builds query lists the
        /// later one first.
        /// </summary>
        [Fact]
        public void BuildsPutThroughTheServiceAreQueriedBackNewestFirst()
        {
            WithServices((builds, levels, vehicles) =>
            {
                string older = NewHash();
                string newer = NewHash();
                builds.PutAsset(older, new BuildDto { Identifier = older, Name = "build " + older, GameVersion = 7 });
                builds.PutAsset(newer, new BuildDto { Identifier = newer, Name = "build " + newer });

                BuildDto stored = builds.GetByIdentifier(older);
                Assert.Equal("build " + older, stored.Name);
                // GameVersion comes back as an unsigned value, hence 7u.
                Assert.Equal(7u, stored.GameVersion);
                // Other runs may put builds meanwhile: only the order of these two is known.
                Assert.Equal(new[] { newer, older }, builds.GetLatestBuilds(50).Items.Select(item => item.Identifier).Where(item => item == newer || item == older));
                // A limit of 1 returns exactly one build.
                Assert.Single(builds.GetLatestBuilds(1).Items);
            });
        }

        [Fact]
        public void LevelStatCreatedForABuildIsQueriedBackWithItsBounds()
        {
            WithServices((builds, levels, vehicles) =>
            {
                string build = NewHash();
                string level = NewHash();
                builds.PutAsset(build, new BuildDto { Identifier = build, Name = "build" });
                levels.PutAsset(level, new LevelDto { Identifier = level, Name = "testbed" });

                // The bounds run from (-100, -50) to (300, 250). The level's hash is reused as the
                // image's id, and a three-byte image stands in for the picture.
                builds.CreateLevelStat(build, level, new LevelStatBundleDto
                {
                    ExportDataPath = "export/testbed",
                    LowerLeft = new Vector2f(-100.0f, -50.0f),
                    UpperRight = new Vector2f(300.0f, 250.0f),
                    ImageBugstarId = long.Parse(level),
                    ImageData = new byte[] { 1, 2, 3 },
                });

                Assert.Equal("testbed", builds.GetAllLevelsForBuild(build).Items.Single().Name);
                // Asks for three stats of the one level, addressed by the uint form of its
                // identifier.
                LevelStatDto stat = builds.GetMultipleLevelStats(build, new StreamableStatFetchDto(
                    new List<uint> { uint.Parse(level) },
                    new List<StreamableStat> { StreamableLevelStat.ExportDataPath, StreamableLevelStat.ImageBounds, StreamableLevelStat.BackgroundImage })).Single();
                Assert.Equal("export/testbed", stat.ExportDataPath);
                // LowerLeft comes back as the bounds' Min and UpperRight as their Max.
                Assert.Equal(-100.0f, stat.ImageBounds.Min.X);
                Assert.Equal(250.0f, stat.ImageBounds.Max.Y);
                Assert.Equal(new byte[] { 1, 2, 3 }, stat.ImageData);
            });
        }

        [Fact]
        public void LevelSpawnPointsAreQueriedBackWithTheLevelStat()
        {
            WithServices((builds, levels, vehicles) =>
            {
                string build = NewHash();
                string level = NewHash();
                builds.PutAsset(build, new BuildDto { Identifier = build, Name = "build" });
                levels.PutAsset(level, new LevelDto { Identifier = level, Name = "testbed" });
                // A level stat is created first, and the spawn points are then created for the
                // same build and level.
                builds.CreateLevelStat(build, level, new LevelStatBundleDto { ImageBugstarId = long.Parse(level), ImageData = new byte[] { 1 } });

                SpawnPointStatDtos spawnPoints = new SpawnPointStatDtos();
                spawnPoints.Items.Add(new SpawnPointStatDto { Name = "start", LevelIdentifier = level, Position = new Vector3f(1, 2, 3) });
                builds.CreateSpawnPointStats(build, level, spawnPoints);

                LevelStatDto stat = builds.GetMultipleLevelStats(build, new StreamableStatFetchDto(
                    new List<uint> { uint.Parse(level) }, new List<StreamableStat> { StreamableLevelStat.SpawnPoints })).Single();
                // The single stored point keeps its position: Y is the 2 sent in (1, 2, 3).
                Assert.Equal(2f, Assert.Single(stat.SpawnPoints).Position.Y);
            });
        }

        /// <summary>
        /// Creates the same hierarchy twice and expects only one child node afterwards, so the
        /// second call replaces the first rather than adding to it.
        /// </summary>
        [Fact]
        public void MapHierarchyCreatedForABuildIsQueriedBackAndReplacedWhole()
        {
            WithServices((builds, levels, vehicles) =>
            {
                string build = NewHash();
                string level = NewHash();
                string section = NewHash();
                builds.PutAsset(build, new BuildDto { Identifier = build, Name = "build" });
                levels.PutAsset(level, new LevelDto { Identifier = level, Name = "testbed" });
                using (ChannelFactory<IMapSectionService> sections = new ChannelFactory<IMapSectionService>(new BasicHttpBinding(), new EndpointAddress(s_sectionAddress)))
                {
                    // The section has to exist as an asset before a hierarchy can name it. It is
                    // put through the map section service's own channel.
                    sections.CreateChannel().PutAsset(section, new MapSectionDto { Identifier = section, Name = "downtown_01" });
                }

                MapHierarchyBundleDto hierarchy = new MapHierarchyBundleDto();
                hierarchy.ChildNodes.Add(new BasicMapSectionStatDto
                {
                    IdentifierString = section,
                    VectorMapPoints = new List<Vector2f> { new Vector2f(0, 0), new Vector2f(10, 0), new Vector2f(10, 20) },
                });
                builds.CreateMapHierarchy(build, level, hierarchy);
                builds.CreateMapHierarchy(build, level, hierarchy);

                // The stored node gets its Name from the section asset, and its points keep their
                // order.
                BasicMapSectionStatDto stored = Assert.IsType<BasicMapSectionStatDto>(builds.GetMapHierarchy(build, level).ChildNodes.Single());
                Assert.Equal("downtown_01", stored.Name);
                Assert.Equal(new[] { 0f, 10f, 10f }, stored.VectorMapPoints.Select(point => point.X));
                Assert.Equal(20f, stored.VectorMapPoints[2].Y);
            });
        }

        /// <summary>
        /// Tries archetype stats before and after the map hierarchy exists. Only the second attempt
        /// is accepted, and its bounding box reads back.
        /// </summary>
        [Fact]
        public void ArchetypeStatsNeedTheMapHierarchyAndAreQueriedBackByArchetype()
        {
            WithServices((builds, levels, vehicles) =>
            {
                string build = NewHash();
                string level = NewHash();
                string section = NewHash();
                string archetype = NewHash();
                builds.PutAsset(build, new BuildDto { Identifier = build, Name = "build" });
                levels.PutAsset(level, new LevelDto { Identifier = level, Name = "testbed" });
                using (ChannelFactory<IMapSectionService> sections = new ChannelFactory<IMapSectionService>(new BasicHttpBinding(), new EndpointAddress(s_sectionAddress)))
                using (ChannelFactory<IArchetypeService> archetypes = new ChannelFactory<IArchetypeService>(new BasicHttpBinding(), new EndpointAddress(s_archetypeAddress)))
                {
                    sections.CreateChannel().PutAsset(section, new MapSectionDto { Identifier = section, Name = "downtown_01" });
                    // The archetype is put as a drawable, so its stat comes back as a
                    // DrawableArchetypeStatDto.
                    archetypes.CreateChannel().PutDrawable(archetype, new DrawableArchetypeDto { Identifier = archetype, Name = "lamppost" });
                }

                ArchetypeStatBundles bundles = new ArchetypeStatBundles();
                bundles.Items.Add(new DrawableArchetypeStatBundle
                {
                    ArchetypeIdentifier = archetype,
                    BoundingBox = new BoundingBox3f(new Vector3f(-1, -1, 0), new Vector3f(1, 1, 4)),
                });
                // Archetype stats hang off the section's stat, so they are refused before the hierarchy exists.
                Assert.ThrowsAny<FaultException>(() => builds.CreateArchetypeStats(build, level, section, bundles));

                MapHierarchyBundleDto hierarchy = new MapHierarchyBundleDto();
                // An empty point list is enough to give the section a stat in this build.
                hierarchy.ChildNodes.Add(new BasicMapSectionStatDto { IdentifierString = section, VectorMapPoints = new List<Vector2f>() });
                builds.CreateMapHierarchy(build, level, hierarchy);
                builds.CreateArchetypeStats(build, level, section, bundles);

                ArchetypeStatDto stat = builds.GetMultipleArchetypeStats(build, level, new StreamableStatFetchDto(
                    new List<uint> { uint.Parse(archetype) }, new List<StreamableStat> { StreamableMapArchetypeStat.BoundingBox })).Single();
                // The box's Max is (1, 1, 4), so its Z is 4.
                Assert.Equal(4f, Assert.IsType<DrawableArchetypeStatDto>(stat).BoundingBox.Max.Z);
            });
        }

        /// <summary>
        /// Checks refusals: a stat for a build that was never put faults, and so does asking for a
        /// known level that has no stat in the build.
        /// </summary>
        [Fact]
        public void StatsForUnknownAssetsOrAssetsWithoutAStatFault()
        {
            WithServices((builds, levels, vehicles) =>
            {
                string build = NewHash();
                string level = NewHash();
                builds.PutAsset(build, new BuildDto { Identifier = build, Name = "build" });
                levels.PutAsset(level, new LevelDto { Identifier = level, Name = "no stat" });

                // A level stat for a build that was never put is refused and nothing is stored.
                Assert.ThrowsAny<FaultException>(() => builds.CreateLevelStat(NewHash(), level, new LevelStatBundleDto()));
                // A known level with no stat in the build is not part of it.
                Assert.ThrowsAny<FaultException>(() => builds.GetLevelForBuild(build, level));
                // The build has no level stats, so its level list is empty.
                Assert.Empty(builds.GetAllLevelsForBuild(build).Items);
            });
        }

        /// <summary>
        /// Two stats are created for the same build and vehicle. The second, with a poly count of
        /// 1200, replaces the first, with 1000.
        /// </summary>
        [Fact]
        public void VehicleStatCreatedForABuildReplacesTheEarlierOne()
        {
            WithServices((builds, levels, vehicles) =>
            {
                string build = NewHash();
                string vehicle = NewHash();
                builds.PutAsset(build, new BuildDto { Identifier = build, Name = "build" });
                vehicles.PutAsset(vehicle, new VehicleDto { Identifier = vehicle, Name = "adder", FriendlyName = "Adder", Category = "Super" });
                Assert.Equal("Adder", vehicles.GetByIdentifier(vehicle).FriendlyName);

                builds.CreateVehicleStat(build, vehicle, new VehicleStatBundleDto { PolyCount = 1000, WheelCount = 4, VehiclePlatformStats = new List<VehiclePlatformStatBundleDto>() });
                builds.CreateVehicleStat(build, vehicle, new VehicleStatBundleDto { PolyCount = 1200, WheelCount = 4, VehiclePlatformStats = new List<VehiclePlatformStatBundleDto>() });

                Assert.Equal(1200, builds.GetVehicleStat(build, vehicle).PolyCount);
                // The build's vehicle list carries the asset's Name, "adder", not its
                // FriendlyName.
                Assert.Equal("adder", builds.GetAllVehiclesForBuild(build).Items.Single().Name);
                Assert.Equal("Super", builds.GetVehicleForBuild(build, vehicle).Category);
            });
        }
    }
}
