/*
 * Runs the external merge program on one scene cut file, with an assets folder holding a concat
 * list and a game data cut file. A scene named as a part in a concat list goes through the merge
 * tool. Without a runnable tool that scene fails, while a scene in no list is copied to the output
 * unchanged.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class MergeExternalTests
    {
        /// <summary>
        /// Input and output share the name scene.cutxml, in root and in root/out; the out folder is
        /// created first on every call.
        /// </summary>
        private static int Run(string root, string scene, string tool)
        {
            Directory.CreateDirectory(Path.Combine(root, "out"));
            return AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.MergeExternal", "LORVIVIO.Pipeline.Animation.Cutscene.MergeExternal",
                "--inputfile", Path.Combine(root, scene + ".cutxml"), "--outputfile", Path.Combine(root, "out", scene + ".cutxml"),
                "--scenename", scene, "--cutfmergeexternal", AnimationProgram.Tool(tool),
                "--assets", Path.Combine(root, "assets"));
        }

        [Fact]
        public void APartOfAConcatSceneIsMergedAndAPlainSceneCopied()
        {
            string root = AnimationProgram.NewFolder("mergeexternal");
            // The concat list names scene_p1.cutpart as a part of bigscene, and bigscene has a
            // game data cut file, which puts scene_p1 on the merge path rather than the copy path.
            AnimationProgram.Write(root, "assets/cuts/!!Cutlists/bigscene.concatlist", "<RexRageCutscenePartFile><path>x:/cuts/bigscene</path>" +
                "<parts><Item><filename>x:/cuts/scene_p1.cutpart</filename></Item></parts></RexRageCutscenePartFile>");
            AnimationProgram.Write(root, "assets/cuts/!!game_data/bigscene.cutxml", "<game/>");
            AnimationProgram.Write(root, "scene_p1.cutxml", "<part/>");
            AnimationProgram.Write(root, "lonely.cutxml", "<lonely/>");

            Assert.Equal(0, Run(root, "scene_p1", "cutfmergeexternal"));
            Assert.True(File.Exists(Path.Combine(root, "out", "scene_p1.cutxml")));

            // Without the merge tool only a scene with no game or replay file gets through, as a copy.
            Assert.Equal(1, Run(root, "scene_p1", "nosuchtool"));
            Assert.Equal(0, Run(root, "lonely", "nosuchtool"));
            Assert.Equal("<lonely/>", File.ReadAllText(Path.Combine(root, "out", "lonely.cutxml")));
        }
    }
}
