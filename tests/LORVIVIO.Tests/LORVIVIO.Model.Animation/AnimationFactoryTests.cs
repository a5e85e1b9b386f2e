/*
 * Checks that AnimationFactory builds in-game clip dictionaries and cutscenes from the export data
 * of the default branch under the tools root. The first test picks the one section holding
 * move_walk and checks its category and clips. The second checks the cutscene list: one concat
 * cutscene with its parts, and one plain cutscene with its names, mission id, branch flag and
 * duration.
 */
using System.Linq;
using LORVIVIO.Model.Animation;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.ModelAnimation
{
    /// <summary>
    /// Tests that use ToolsRoot share the RS_TOOLSROOT collection, so xUnit runs them one after
    /// another rather than in parallel.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class AnimationFactoryTests
    {
        [Fact]
        public void InGameClipDictionariesAreTheClipsOfEachSectionsZips()
        {
            AnimationFactory factory = new AnimationFactory(ToolsRoot.Config.Project.DefaultBranch, null);
            // Single with a predicate fails unless exactly one section has a dictionary named
            // move_walk. That section must then hold only that dictionary.
            IClipDictionaryCollection section = factory.CreateInGameClipDictionaryCollectionsFromExportData().Single(s => s.ClipDictionaries.Any(d => d.Name == "move_walk"));
            IClipDictionary dictionary = section.ClipDictionaries.Single();
            Assert.Equal("move_walk", dictionary.Name);
            Assert.Equal(ClipDictionaryCategory.GAME, dictionary.Category);
            // The clip names are sorted first, so the comparison ignores the order the clips are
            // listed in.
            Assert.Equal(new[] { "run", "walk" }, dictionary.Clips.Select(c => c.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void CutscenesAreTheExportedPartsLessExclusionsAndTheConcatLists()
        {
            AnimationFactory factory = new AnimationFactory(ToolsRoot.Config.Project.DefaultBranch, null);
            ICutscene[] cutscenes = factory.CreateCutsceneCollection(DataSource.SceneXml).OrderBy(c => c.Name).ToArray();

            // The cutscenes are sorted by name, so index 0 is tb_full and index 1 is tb_intro.
            // tb_outro is expected only as a part of the concat, not as a cutscene of its own.
            Assert.Equal(new[] { "tb_full", "tb_intro" }, cutscenes.Select(c => c.Name).ToArray());
            ICutscene concat = cutscenes[0];
            Assert.True(concat.IsConcat);
            Assert.Equal(new[] { "tb_intro", "tb_outro" }, concat.Parts.Select(p => p.Name).ToArray());
            Assert.Equal(16.0f, concat.TotalDuration);
            ICutscene intro = cutscenes[1];
            Assert.Equal("Testbed Intro", intro.FriendlyName);
            Assert.Equal("TB1", intro.MissionId);
            Assert.True(intro.HasBranch);
            Assert.Equal(12.5f, intro.TotalDuration);
        }
    }
}
