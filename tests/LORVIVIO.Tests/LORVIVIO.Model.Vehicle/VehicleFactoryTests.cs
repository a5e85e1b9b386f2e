/*
 * Builds the vehicle collection from SceneXml data for the default branch of the shared toolsroot
 * config. It checks the metadata fields, then the streamed stats, then the per-platform stats.
 * Stats are filled only by LoadStats, which is called twice, so each group is read after its own
 * load.
 */
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Vehicle;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ModelVehicle
{
    [Collection("RS_TOOLSROOT")]
    public class VehicleFactoryTests
    {
        [Fact]
        public void VehiclesComeFromTheVehicleMetadataAndTheirSceneXml()
        {
            IBranch branch = ToolsRoot.Config.Project.DefaultBranch;
            // The collection is disposable and is released when the using block ends.
            using (IVehicleCollection vehicles = VehicleFactory.CreateCollection(DataSource.SceneXml, branch))
            {
                IVehicle vehicle = vehicles.Single();
                Assert.Equal("testcar", vehicle.Name);
                Assert.Equal("Test Car", vehicle.FriendlyName);
                Assert.Equal(VehicleCategory.Car, vehicle.Category);

                // Counts and textures are read only after this LoadStats call.
                vehicles.LoadStats(new[] { StreamableVehicleStat.PolyCount, StreamableVehicleStat.WheelCount,
                    StreamableVehicleStat.DoorCount, StreamableVehicleStat.Shaders });
                Assert.Equal(5000, vehicle.PolyCount);
                Assert.Equal(2, vehicle.WheelCount);
                Assert.Equal(1, vehicle.DoorCount);
                Assert.Equal("testcar_d", vehicle.Textures.Single().Name);

                // The branch's one target reads the content tree's vehicles pack: sizes summed over the
                // fragment, texture dictionary and clip dictionary, and the "_hi" fragment apart.
                vehicles.LoadStats(new[] { StreamableVehicleStat.PlatformStats });
                IVehiclePlatformStat win64 = vehicle.PlatformStats.Single().Value;
                Assert.Equal(LORVIVIO.Platform.Platform.Win64, win64.Platform);
                // The expected 156 is three sizes of 52 each; the "_hi" fragment's 55 is reported
                // separately and not included.
                Assert.Equal(52u * 3, win64.VirtualSize);
                Assert.Equal(55u, win64.HiVirtualSize);
            }
        }
    }
}
