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
            AnimationProgram.Write(root, "in/walk.clipxml", "<clip/>");
            AnimationProgram.Write(root, "in/walk.anim", "walk");
            string output = Path.Combine(root, "out");
            string zip = Path.Combine(root, "out.zip");

            int exitCode = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.ClipDictionary",
                "LORVIVIO.Pipeline.Animation.ClipDictionary", "--clipxmledit", AnimationProgram.Tool("clipxmledit"),
                "--inputzip", Path.Combine(root, "in"), "--outputdir", output, "--outputzip", zip);

            Assert.Equal(0, exitCode);
            Assert.False(File.Exists(Path.Combine(output, "walk.clipxml")));
            using (ZipFile archive = ZipFile.Read(zip))
                Assert.Contains("walk.anim", archive.Entries.Select(e => Path.GetFileName(e.FileName)));
        }
    }
}
