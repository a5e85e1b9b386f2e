using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class MergeFacialTests
    {
        [Fact]
        public void AnimsAndClipsReachTheOutputAfterTheCombineStep()
        {
            string root = AnimationProgram.NewFolder("mergefacial");
            AnimationProgram.Write(root, "in/hero.anim", "hero");
            AnimationProgram.Write(root, "in/hero.clip", "hero");
            string cut = AnimationProgram.Write(root, "in/data.cutxml", "<rage__cutfCutsceneFile2/>");
            string output = Path.Combine(root, "out");

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.MergeFacial", "LORVIVIO.Pipeline.Animation.Cutscene.MergeFacial",
                "--inputdir", Path.Combine(root, "in"), "--outputdir", output, "--cutfile", cut,
                "--cutfanimcombine", AnimationProgram.Tool("cutfanimcombine"), "--animcombine", AnimationProgram.Tool("animcombine"),
                "--animedit", AnimationProgram.Tool("animedit"), "--clipedit", AnimationProgram.Tool("clipedit"));

            Assert.Equal(0, exit);
            Assert.Equal("hero", File.ReadAllText(Path.Combine(output, "hero.anim")));
            Assert.True(File.Exists(Path.Combine(output, "hero.clip")));
        }
    }
}
