using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class CutsceneConcatenationLightingTests
    {
        private static int Run(string root, params string[] parts)
        {
            string shots = string.Empty;
            foreach (string part in parts)
                shots += Path.Combine(root, part, "shot_01.cutxml") + ",";
            return AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenationLighting",
                "LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenationLighting",
                "--inputdir", shots, "--outputdir", Path.Combine(root, "out") + Path.DirectorySeparatorChar,
                "--animconcat", AnimationProgram.Tool("animconcat"), "--clipconcat", AnimationProgram.Tool("clipconcat"),
                "--cutconcat", AnimationProgram.Tool("cutfconcat"), "--cutlightmerge", AnimationProgram.Tool("cutflightmerge"));
        }

        private static void Part(string root, string part, string light)
        {
            AnimationProgram.Write(root, part + "/shot_01.cutxml", "<rage__cutfCutsceneFile2/>");
            AnimationProgram.Write(root, part + "/data.cutxml", "<rage__cutfCutsceneFile2/>");
            AnimationProgram.Write(root, part + "/data.lightxml", "<rage__cutfCutsceneFile2><pCutsceneObjects>" +
                "<Item type=\"rage__cutfLightObject\"><cName>" + light + "</cName></Item></pCutsceneObjects></rage__cutfCutsceneFile2>");
        }

        [Fact]
        public void LightsOfTheShotsAreJoinedUnlessANameRepeats()
        {
            string root = AnimationProgram.NewFolder("light");
            Part(root, "partA", "key_a");
            Part(root, "partB", "KEY_A");
            Part(root, "partC", "fill");
            Directory.CreateDirectory(Path.Combine(root, "out"));

            Assert.Equal(0, Run(root, "partA", "partC"));
            Assert.True(File.Exists(Path.Combine(root, "out", "data.lightxml")));
            Assert.Equal(1, Run(root, "partA", "partB"));
        }
    }
}
