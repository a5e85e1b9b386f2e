/*
 * Writes cutscene parts, each a data.cutpart listing its shots plus per-shot cut, stream and anim
 * files, then runs the merge program with the part folders joined by commas and the cutfmerge
 * tool. The first test merges two parts whose shots match apart from letter case and order, and
 * expects exit 1 with the output folder removed when the shot lists differ. The second shows that
 * a missing output path is created and that a loose anim in a part folder reaches the output.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class CutsceneMergeTests
    {
        /// <summary>
        /// The cutpart Item keeps the shot name as given, e.g. Shot_01.cutxml, while the files on
        /// disk use the lowercase name, shot_01.cutxml and shot_01/, so the program has to match
        /// shots regardless of case; each shot anim holds the part name.
        /// </summary>
        private static void Part(string root, string part, params string[] shots)
        {
            string items = string.Empty;
            foreach (string shot in shots)
            {
                items += "<Item><name>" + shot + ".cutxml</name></Item>";
                AnimationProgram.Write(root, part + "/" + shot.ToLower() + ".cutxml", "<rage__cutfCutsceneFile2/>");
                AnimationProgram.Write(root, part + "/" + shot.ToLower() + "/data_stream.cutxml", "<rage__cutfCutsceneFile2/>");
                AnimationProgram.Write(root, part + "/" + shot.ToLower() + "/" + shot + ".anim", part);
            }
            AnimationProgram.Write(root, part + "/data.cutpart", "<RexRageCutscenePartFile><parts>" + items + "</parts></RexRageCutscenePartFile>");
            AnimationProgram.Write(root, part + "/data.cutxml", "<rage__cutfCutsceneFile2/>");
            AnimationProgram.Write(root, part + "/data_stream.cutxml", "<rage__cutfCutsceneFile2/>");
        }

        private static int Run(string root, string output, params string[] parts)
        {
            // Creates the output folder before every run, so the failing case shows that the
            // program itself deletes it.
            Directory.CreateDirectory(output);
            return AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.CutsceneMerge", "LORVIVIO.Pipeline.Animation.Cutscene.CutsceneMerge",
                "--inputdir", string.Join(",", System.Array.ConvertAll(parts, p => Path.Combine(root, p))),
                "--outputdir", output, "--cutfmerge", AnimationProgram.Tool("cutfmerge"));
        }

        [Fact]
        public void PartsWithTheSameShotsMergeAndOthersRemoveTheOutput()
        {
            string root = AnimationProgram.NewFolder("merge");
            Part(root, "partA", "Shot_01", "Shot_02");
            // The same shots as partA in reverse order and lower case; the expected exit 0 shows
            // that neither order nor case blocks a merge.
            Part(root, "partB", "shot_02", "shot_01");
            Part(root, "partC", "shot_01");

            string output = Path.Combine(root, "out");
            Assert.Equal(0, Run(root, output, "partA", "partB"));
            Assert.True(File.Exists(Path.Combine(output, "data.cutxml")));
            Assert.True(File.Exists(Path.Combine(output, "data_stream.cutxml")));
            Assert.True(File.Exists(Path.Combine(output, "shot_02.cutxml")));
            Assert.True(File.Exists(Path.Combine(output, "shot_01", "data_stream.cutxml")));

            string failed = Path.Combine(root, "failed");
            // partC lacks shot_02, so the shot lists differ; exit 1 and the vanished folder show
            // the output is removed rather than left half written.
            Assert.Equal(1, Run(root, failed, "partA", "partC"));
            Assert.False(Directory.Exists(failed));
        }

        [Fact]
        public void AMissingOutputFolderIsCreated()
        {
            string root = AnimationProgram.NewFolder("mergenew");
            Part(root, "partA", "Shot_01");
            Part(root, "partB", "shot_01");
            AnimationProgram.Write(root, "partA/hero.anim", "hero");

            string output = Path.Combine(root, "new", "out");
            // Called directly instead of through Run, so root/new/out does not exist beforehand
            // and the program must create both levels.
            Assert.Equal(0, AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.CutsceneMerge", "LORVIVIO.Pipeline.Animation.Cutscene.CutsceneMerge",
                "--inputdir", Path.Combine(root, "partA") + "," + Path.Combine(root, "partB"),
                "--outputdir", output, "--cutfmerge", AnimationProgram.Tool("cutfmerge")));
            Assert.True(File.Exists(Path.Combine(output, "data.cutxml")));
            Assert.True(File.Exists(Path.Combine(output, "shot_01", "data_stream.cutxml")));
            Assert.Equal("hero", File.ReadAllText(Path.Combine(output, "hero.anim")));
        }
    }
}
