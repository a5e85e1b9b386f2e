/*
 * Checks WeaponFactory against the shared tools-root config. From SceneXml on the default branch
 * it must yield exactly one weapon, whose name, friendly name and category are read straight away
 * and whose poly count, bone count and textures are read after LoadStats. From Database it must
 * accept a build with a null branch.
 */
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Weapon;
using LORVIVIO.Model.Weapon;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ModelWeapon
{
    [Collection("RS_TOOLSROOT")]
    public class WeaponFactoryTests
    {
        [Fact]
        public void WeaponsComeFromTheWeaponInfosAndTheirSceneXml()
        {
            IBranch branch = ToolsRoot.Config.Project.DefaultBranch;
            using (IWeaponCollection weapons = WeaponFactory.CreateCollection(DataSource.SceneXml, branch))
            {
                // Single throws on an empty collection or on more than one weapon, so this line
                // also checks that the count is one.
                IWeapon weapon = weapons.Single();
                Assert.Equal("WEAPON_TESTPISTOL", weapon.Name);
                Assert.Equal("Test Pistol", weapon.FriendlyName);
                Assert.Equal(WeaponCategory.Pistol, weapon.Category);

                // The asserts below read only these three requested stats; the texture names come
                // from the Shaders stat.
                weapons.LoadStats(new[] { StreamableWeaponStat.PolyCount, StreamableWeaponStat.BoneCount, StreamableWeaponStat.Shaders });
                Assert.Equal(1200, weapon.PolyCount);
                Assert.Equal(1, weapon.BoneCount);
                Assert.Equal(new[] { "w_pi_testpistol_d", "w_pi_testpistol_n" }, weapon.Textures.Select(t => t.Name).ToArray());
            }
        }

        [Fact]
        public void ADatabaseCollectionIsAskedForWithABuildAndNoBranch()
        {
            // The branch is for export data only; the database source needs just the build.
            Assert.Null(Record.Exception(() => WeaponFactory.CreateCollection(DataSource.Database, null, "1")));
        }
    }
}
