/*
 * Checks that CharacterFactory finds exactly one character in the default branch's export data,
 * with its name and category. It then loads the polygon count, bone count and shader stats on
 * request and reads them back from the character.
 */
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Model.Character;
using LORVIVIO.Model.Common;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ModelCharacter
{
    [Collection("RS_TOOLSROOT")]
    public class CharacterFactoryTests
    {
        [Fact]
        public void CharactersComeFromTheCategoryFoldersOfTheExportData()
        {
            IBranch branch = ToolsRoot.Config.Project.DefaultBranch;
            using (ICharacterCollection characters = CharacterFactory.CreateCollection(DataSource.SceneXml, branch))
            {
                ICharacter character = characters.Single();
                Assert.Equal("a_m_testped", character.Name);
                Assert.Equal(CharacterCategory.ComponentPeds, character.Category);

                // The three stats requested here are the ones the poly count, bone count and
                // texture checks below read.
                characters.LoadStats(new[] { StreamableCharacterStat.PolyCount, StreamableCharacterStat.BoneCount, StreamableCharacterStat.Shaders });
                Assert.Equal(800, character.PolyCount);
                Assert.Equal(2, character.BoneCount);
                Assert.Equal("a_m_testped_head_d", character.Textures.Single().Name);
            }
        }
    }
}
