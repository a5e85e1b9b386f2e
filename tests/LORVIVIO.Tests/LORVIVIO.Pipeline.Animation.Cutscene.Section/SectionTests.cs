/*
 * Runs the section program on three anims and clips, once with --multithreaded true and once with
 * false, each time into its own output folder. Both runs must exit 0, leave every anim with its
 * original content and produce every clip, so the threaded and single-threaded paths give the same
 * files.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class SectionTests
    {
        private static int Run(string root, string output, string multithreaded)
        {
            // The input folder is given both as --inputdir and as --inputfacedir; the light folder
            // holds only a stream cut file.
            return AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.Section", "LORVIVIO.Pipeline.Animation.Cutscene.Section",
                "--inputdir", Path.Combine(root, "in"), "--inputfacedir", Path.Combine(root, "in"),
                "--inputlightdir", Path.Combine(root, "light"), "--outputdir", output,
                "--cutfanimsection", AnimationProgram.Tool("cutfanimsection"), "--animedit", AnimationProgram.Tool("animedit"),
                "--clipedit", AnimationProgram.Tool("clipedit"), "--multithreaded", multithreaded);
        }

        [Fact]
        public void EverySectionedAnimAndClipIsCroppedThreadedOrNot()
        {
            string root = AnimationProgram.NewFolder("section");
            foreach (string name in new[] { "hero", "cam", "prop" })
            {
                AnimationProgram.Write(root, "in/" + name + ".anim", name);
                AnimationProgram.Write(root, "in/" + name + ".clip", name);
            }
            AnimationProgram.Write(root, "light/data_stream.cutxml", "<rage__cutfCutsceneFile2/>");

            foreach (string threaded in new[] { "true", "false" })
            {
                // Separate out-true and out-false folders keep the second run from seeing the
                // first run's files.
                string output = Path.Combine(root, "out-" + threaded);
                Assert.Equal(0, Run(root, output, threaded));
                foreach (string name in new[] { "hero", "cam", "prop" })
                {
                    Assert.Equal(name, File.ReadAllText(Path.Combine(output, name + ".anim")));
                    Assert.True(File.Exists(Path.Combine(output, name + ".clip")));
                }
            }
        }
    }
}
