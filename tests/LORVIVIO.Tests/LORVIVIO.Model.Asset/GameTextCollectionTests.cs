/*
 * Loads the English game text for the default branch and checks how labels resolve. The same label
 * gives different text on different platforms, and labels match whatever their case. Labels held
 * in a section are found only when that section is named, with the section name matched without
 * regard to case. Lookups in a language that was not loaded throw.
 */
using LORVIVIO.Model.Asset.GameText;
using LORVIVIO.Model.Common.GameText;
using LORVIVIO.Tests.Configuration;
using Xunit;
using PlatformKind = LORVIVIO.Platform.Platform;

namespace LORVIVIO.Tests.ModelAsset
{
    [Collection("RS_TOOLSROOT")]
    public class GameTextCollectionTests
    {
        [Fact]
        public void PlatformTextOverridesTheSharedTextAndSectionsHoldTheirOwnLabels()
        {
            GameTextCollection text = new GameTextCollection(ToolsRoot.Config.Project.DefaultBranch);
            Assert.True(text.LoadLanguage(Language.English));

            // The same label gives different text on PS4 and Win64. The upper-case and lower-case
            // spellings both resolve.
            Assert.Equal("Options Menu", text.GetText("MENU_TITLE", Language.English, PlatformKind.PS4));
            Assert.Equal("Pause Menu", text.GetText("menu_title", Language.English, PlatformKind.Win64));
            Assert.Equal("Testbed Mission", text.GetText("tb_name", Language.English, PlatformKind.Win64, "tb_mission"));

            string missing;
            // tb_name is found only through the tb_mission section. Without a section, TryGetText
            // returns false and sets the output to null.
            Assert.False(text.TryGetText("tb_name", Language.English, PlatformKind.Win64, out missing));
            Assert.Null(missing);
            // Only English was loaded, so a French lookup throws KeyNotFoundException.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => text.GetText("menu_title", Language.French, PlatformKind.Win64));
        }

        [Fact]
        public void SectionIsFoundWhateverTheCaseOfItsName()
        {
            GameTextCollection text = new GameTextCollection(ToolsRoot.Config.Project.DefaultBranch);
            Assert.True(text.LoadLanguage(Language.English));
            Assert.Equal("Testbed Mission", text.GetText("tb_name", Language.English, PlatformKind.Win64, "TB_Mission"));
        }
    }
}
