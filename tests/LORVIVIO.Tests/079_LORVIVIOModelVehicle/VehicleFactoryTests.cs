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
            using (IVehicleCollection vehicles = VehicleFactory.CreateCollection(DataSource.SceneXml, branch))
            {
                IVehicle vehicle = vehicles.Single();
                Assert.Equal("testcar", vehicle.Name);
                Assert.Equal("Test Car", vehicle.FriendlyName);
                Assert.Equal(VehicleCategory.Car, vehicle.Category);

                vehicles.LoadStats(new[] { StreamableVehicleStat.PolyCount, StreamableVehicleStat.WheelCount,
                    StreamableVehicleStat.DoorCount, StreamableVehicleStat.Shaders });
                Assert.Equal(5000, vehicle.PolyCount);
                Assert.Equal(2, vehicle.WheelCount);
                Assert.Equal(1, vehicle.DoorCount);
                Assert.Equal("testcar_d", vehicle.Textures.Single().Name);
            }
        }
    }
}
