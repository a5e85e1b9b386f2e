/*
 * Sets up scene parts, each with cut, stream and light files and one shot folder, and runs the
 * lighting concatenation program on the shot folders of the chosen parts. Parts with different
 * light names must join into one data.lightxml, with the animated light's anim copied to the
 * output. Two parts whose light names differ only in letter case must make the run exit with 1.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class CutsceneConcatenationLightingTests
    {
        /// <summary>
        /// Builds --inputdir as root/part/shot_01 for each part, each followed by a comma, so the
        /// list always ends in one, e.g. ".../partA/shot_01,.../partC/shot_01,"; the program is run
        /// with that trailing comma as it is.
        /// </summary>
        private static int Run(string root, params string[] parts)
        {
            string shots = string.Empty;
            foreach (string part in parts)
                shots += Path.Combine(root, part, "shot_01") + ",";
            return AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenationLighting",
                "LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenationLighting",
                "--inputdir", shots, "--outputdir", Path.Combine(root, "out"),
                "--animconcat", AnimationProgram.Tool("animconcat"), "--clipconcat", AnimationProgram.Tool("clipconcat"),
                "--cutconcat", AnimationProgram.Tool("cutfconcat"), "--cutlightmerge", AnimationProgram.Tool("cutflightmerge"));
        }

        /// <summary>A scene folder with its cut, light and shot files, and the folder of its one shot.</summary>
        private static void Part(string root, string part, string light, string animatedLight = null)
        {
            string cut = "<rage__cutfCutsceneFile2><fTotalDuration value=\"2\"/></rage__cutfCutsceneFile2>";
            AnimationProgram.Write(root, part + "/shot_01.cutxml", cut);
            AnimationProgram.Write(root, part + "/shot_01/data_stream.cutxml", cut);
            AnimationProgram.Write(root, part + "/data.cutxml", cut);
            string items = "<Item type=\"rage__cutfLightObject\"><cName>" + light + "</cName></Item>";
            // Only a part given an animated light gets a second Item of type
            // rage__cutfAnimatedLightObject and a name.anim file beside data.lightxml; that anim
            // is later expected in the output.
            if (animatedLight != null)
            {
                items += "<Item type=\"rage__cutfAnimatedLightObject\"><cName>" + animatedLight + "</cName></Item>";
                AnimationProgram.Write(root, part + "/" + animatedLight + ".anim", animatedLight);
            }
            AnimationProgram.Write(root, part + "/data.lightxml", "<rage__cutfCutsceneFile2><pCutsceneObjects>" + items +
                "</pCutsceneObjects></rage__cutfCutsceneFile2>");
        }

        [Fact]
        public void LightsOfTheShotsAreJoinedUnlessANameRepeats()
        {
            string root = AnimationProgram.NewFolder("light");
            Part(root, "partA", "key_a", "flicker");
            Part(root, "partB", "KEY_A");
            Part(root, "partC", "fill");
            Directory.CreateDirectory(Path.Combine(root, "out"));

            Assert.Equal(0, Run(root, "partA", "partC"));
            Assert.True(File.Exists(Path.Combine(root, "out", "data.lightxml")));
            Assert.True(File.Exists(Path.Combine(root, "out", "flicker.anim")));
            // partB's KEY_A differs from partA's key_a only in case, and the expected exit 1 shows
            // the repeated-name check ignores case.
            Assert.Equal(1, Run(root, "partA", "partB"));
        }
    }
}
