using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class SliceDiceTests
    {
        [Fact]
        public void SceneAnimsAreSlicedPerShotAndJoinedAgain()
        {
            // The EST metadata of scene "sdscene" (mission "sdmission") ships in toolsroot/: shot_1 has one range, shot_2 two.
            string root = AnimationProgram.NewFolder("slicedice");
            AnimationProgram.Write(root, "in/data.cutpart", "<RexRageCutscenePartFile><parts><Item><name>shot_1</name></Item>" +
                "<Item><name>shot_2</name></Item></parts></RexRageCutscenePartFile>");
            foreach (string cut in new[] { "data_master", "shot_1", "shot_2" })
                AnimationProgram.Write(root, "in/" + cut + ".cutxml", "<rage__cutfCutsceneFile2/>");
            AnimationProgram.Write(root, "in/hero.anim", "hero");
            AnimationProgram.Write(root, "in/hero.clip", "hero");
            AnimationProgram.Write(root, "in/faces/hero_face.anim", "face");
            string output = Path.Combine(root, "out");

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.SliceDice", "LORVIVIO.Pipeline.Animation.Cutscene.SliceDice",
                "--inputdir", Path.Combine(root, "in"), "--outputdir", output,
                "--animedit", AnimationProgram.Tool("animedit"), "--clipedit", AnimationProgram.Tool("clipedit"),
                "--clipconcat", AnimationProgram.Tool("clipconcat"), "--animconcat", AnimationProgram.Tool("animconcat"),
                "--cutfconcat", AnimationProgram.Tool("cutfconcat"), "--cutfrebuild", AnimationProgram.Tool("cutfrebuild"),
                "--scenename", "sdscene", "--missionname", "sdmission");

            Assert.Equal(0, exit);
            Assert.True(File.Exists(Path.Combine(output, "shot_2", "hero", "hero_1.anim")));
            Assert.False(File.Exists(Path.Combine(output, "shot_1", "hero", "hero_1.anim")));
            Assert.Equal("hero", File.ReadAllText(Path.Combine(output, "hero.anim")));
            Assert.Equal("face", File.ReadAllText(Path.Combine(output, "faces", "hero_face.anim")));
            Assert.True(File.Exists(Path.Combine(output, "shot_2", "data_stream.cutxml")));
            Assert.True(File.Exists(Path.Combine(output, "data.cutxml")));
        }
    }
}
