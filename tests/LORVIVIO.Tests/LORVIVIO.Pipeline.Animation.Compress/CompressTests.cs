/*
 * Runs the compress program over input folders named in the compression@skeleton@additive form,
 * passing the compress tool, a rules folder, a skeleton folder and a default skeleton. It checks
 * that the results land directly in the output folder. The first fact covers one rules file per
 * compression name, an empty skeleton part and a multithreaded run. The second fact puts a space
 * in every path and uses a two-line rules file, run single-threaded.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class CompressTests
    {
        [Fact]
        public void CompressesEveryAnimOfTheRulesSkeletonFolders()
        {
            string root = AnimationProgram.NewFolder("compress");
            AnimationProgram.Write(root, "in/default@biped@0/a.anim", "a");
            // A .clip beside the animation is expected in the output as well.
            AnimationProgram.Write(root, "in/default@biped@0/a.clip", "a");
            // The skeleton part between the @ signs is empty; b.anim must still come out, with
            // default.skel passed as --defaultskeleton.
            AnimationProgram.Write(root, "in/high@@1/b.anim", "b");
            AnimationProgram.Write(root, "tmpl/default.txt", "rules");
            AnimationProgram.Write(root, "tmpl/high.txt", "rules");
            AnimationProgram.Write(root, "skel/biped.skel", "skel");
            string defaultSkel = AnimationProgram.Write(root, "skel/default.skel", "skel");
            Directory.CreateDirectory(Path.Combine(root, "out"));

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Compress", "LORVIVIO.Pipeline.Animation.Coalesce",
                "--compress", AnimationProgram.Tool("compress"), "--templatepath", Path.Combine(root, "tmpl"),
                "--skeletonpath", Path.Combine(root, "skel"), "--inputdir", Path.Combine(root, "in"),
                "--outputdir", Path.Combine(root, "out"), "--defaultskeleton", defaultSkel, "--multithreaded", "true");

            Assert.Equal(0, exit);
            // The output is flat: a.anim lands directly in out, not in a folder named after its
            // input folder.
            Assert.True(File.Exists(Path.Combine(root, "out", "a.anim")));
            Assert.True(File.Exists(Path.Combine(root, "out", "a.clip")));
            Assert.True(File.Exists(Path.Combine(root, "out", "b.anim")));
        }

        [Fact]
        public void PathsAndRulesWithSpacesReachTheCompressorWhole()
        {
            // The folder's name holds a space, so every path passed below holds one too.
            string root = AnimationProgram.NewFolder("compress spaced");
            AnimationProgram.Write(root, "in/default@biped@0/a.anim", "a");
            // The rules have two lines, each a name and a value separated by a space; this is the
            // high-compression rules file name used for default folders.
            AnimationProgram.Write(root, "tmpl/default.txt", "maxblocksize 65536\ncompressionerrortolerance 0.005");
            AnimationProgram.Write(root, "skel/biped.skel", "skel");
            string defaultSkel = AnimationProgram.Write(root, "skel/default.skel", "skel");
            Directory.CreateDirectory(Path.Combine(root, "out"));

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Compress", "LORVIVIO.Pipeline.Animation.Coalesce",
                "--compress", AnimationProgram.Tool("compress"), "--templatepath", Path.Combine(root, "tmpl"),
                "--skeletonpath", Path.Combine(root, "skel"), "--inputdir", Path.Combine(root, "in"),
                "--outputdir", Path.Combine(root, "out"), "--defaultskeleton", defaultSkel, "--multithreaded", "false");

            Assert.Equal(0, exit);
            // The output file keeps the input's text, so the whole file went through the
            // compressor and came back out.
            Assert.Equal("a", File.ReadAllText(Path.Combine(root, "out", "a.anim")));
        }
    }
}
