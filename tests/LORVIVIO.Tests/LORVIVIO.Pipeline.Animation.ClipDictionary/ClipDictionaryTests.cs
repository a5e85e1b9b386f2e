/*
 * Runs the clip dictionary program through AnimationProgram.Run, passing the clipxmledit tool and
 * a folder with two XML clips and one animation. It then checks the program's exit code, the zip
 * it writes and the converted clip left in the output folder.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class ClipDictionaryTests
    {
        [Fact]
        public void FolderInputIsConvertedAndZippedIntoANewOutputFolder()
        {
            string root = AnimationProgram.NewFolder("clipdictionary");
            AnimationProgram.Write(root, "in/walk.clipxml", "<clip name=\"walk\"/>");
            AnimationProgram.Write(root, "in/walk.anim", "walk");
            AnimationProgram.Write(root, "in/run.clipxml", "<clip name=\"run\"/>");
            string output = Path.Combine(root, "out");
            string zip = Path.Combine(root, "out.zip");

            int exitCode = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.ClipDictionary",
                "LORVIVIO.Pipeline.Animation.ClipDictionary", "--clipxmledit", AnimationProgram.Tool("clipxmledit"),
                "--inputzip", Path.Combine(root, "in"), "--outputdir", output, "--outputzip", zip);

            Assert.Equal(0, exitCode);
            // The XML source is not copied to the output folder; only the converted .clip files
            // and the animation end up in the zip.
            Assert.False(File.Exists(Path.Combine(output, "walk.clipxml")));
            // Each XML clip was converted by clipxmledit into its clip, zipped with the animation.
            using (ZipFile archive = ZipFile.Read(zip))
                Assert.Equal(new[] { "run.clip", "walk.anim", "walk.clip" }, archive.Entries.Select(e => Path.GetFileName(e.FileName)).OrderBy(n => n));
            // In this setup, the converted run.clip holds exactly the text of its XML source.
            Assert.Equal("<clip name=\"run\"/>", File.ReadAllText(Path.Combine(output, "run.clip")));
        }
    }
}
