/*
 * Builds shot folders on disk, runs the cutscene concatenation program over two of them with the
 * concat tools and an audio name, and checks the output folder and the exit code. Shot writes each
 * shot's anim, clip and stream cut files, and both tests call it before passing the shot folders,
 * joined by a comma, to AnimationProgram.Run. The first test expects every distinct anim and clip
 * plus both cut files; the second expects a nonzero exit and no anim when the anim tool cannot
 * run.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class CutsceneConcatenationTests
    {
        /// <summary>
        /// Writes name/anim.anim and name/anim.clip for each anim, each holding the shot name, then
        /// a data_stream.cutxml whose pCutsceneObjects lists one Item per anim, so the cut file's
        /// objects always match the files written.
        /// </summary>
        private static void Shot(string root, string name, params string[] anims)
        {
            string items = string.Empty;
            foreach (string anim in anims)
            {
                AnimationProgram.Write(root, name + "/" + anim + ".anim", name);
                AnimationProgram.Write(root, name + "/" + anim + ".clip", name);
                items += "<Item><cName>" + anim + "</cName></Item>";
            }
            AnimationProgram.Write(root, name + "/data_stream.cutxml", "<rage__cutfCutsceneFile2>\n<fTotalDuration value=\"4.5\"/>\n" +
                "<pCutsceneObjects>" + items + "</pCutsceneObjects>\n</rage__cutfCutsceneFile2>\n");
        }

        [Fact]
        public void ShotsAreJoinedIntoOneAnimClipAndCutFileEach()
        {
            string root = AnimationProgram.NewFolder("concat");
            Shot(root, "shotA", "walk", "cam");
            // shotB has only walk, so cam exists in one shot alone, yet cam.anim and cam.clip are
            // still expected in the output.
            Shot(root, "shotB", "walk");
            string output = Path.Combine(root, "out");
            Directory.CreateDirectory(output);

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation",
                "LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation",
                "--inputdir", Path.Combine(root, "shotA") + "," + Path.Combine(root, "shotB"), "--outputdir", output,
                "--animconcat", AnimationProgram.Tool("animconcat"), "--clipconcat", AnimationProgram.Tool("clipconcat"),
                "--cutconcat", AnimationProgram.Tool("cutfconcat"), "--audio", "scene.wav");

            Assert.Equal(0, exit);
            foreach (string file in new[] { "walk.anim", "cam.anim", "walk.clip", "cam.clip", "data.cutxml", "data_stream.cutxml" })
                Assert.True(File.Exists(Path.Combine(output, file)), file);
            // A second run with only --outputdir must return 1, so missing inputs and tool paths
            // are not passed over.
            Assert.Equal(1, AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation",
                "LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation", "--outputdir", output));
        }

        [Fact]
        public void AnAnimConcatToolThatCannotRunFailsTheConcatenation()
        {
            string root = AnimationProgram.NewFolder("concatfail");
            Shot(root, "shotA", "walk");
            Shot(root, "shotB", "walk");
            string output = Path.Combine(root, "out");
            Directory.CreateDirectory(output);

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation",
                "LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation",
                "--inputdir", Path.Combine(root, "shotA") + "," + Path.Combine(root, "shotB"), "--outputdir", output,
                "--animconcat", AnimationProgram.Tool("nosuchtool"), "--clipconcat", AnimationProgram.Tool("clipconcat"),
                "--cutconcat", AnimationProgram.Tool("cutfconcat"), "--audio", "scene.wav");

            Assert.NotEqual(0, exit);
            Assert.False(File.Exists(Path.Combine(output, "walk.anim")));
        }
    }
}
