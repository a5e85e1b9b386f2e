/*
 * Writes body anims and clips for two characters, a face anim for each under faces/, a camera anim
 * with no face, and a cut file, then runs the facial merge program with its four tools. The
 * expected output joins each body anim with its face anim, carries the clips over, and copies the
 * camera anim as it is.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class MergeFacialTests
    {
        [Fact]
        public void BodyAndFaceAnimsAreMergedAndClipsReachTheOutput()
        {
            string root = AnimationProgram.NewFolder("mergefacial");
            foreach (string name in new[] { "hero", "villain" })
            {
                AnimationProgram.Write(root, "in/" + name + ".anim", name);
                AnimationProgram.Write(root, "in/" + name + ".clip", name + " clip");
                // Each face anim holds " face" with a leading space, so a merged body reads e.g.
                // "hero face", which shows the face content following the body content.
                AnimationProgram.Write(root, "in/faces/" + name + "_face.anim", " face");
            }
            AnimationProgram.Write(root, "in/camera.anim", "camera");
            // Write returns the path of the file it wrote, which is passed as --cutfile.
            string cut = AnimationProgram.Write(root, "in/data.cutxml", "<rage__cutfCutsceneFile2/>");
            string output = Path.Combine(root, "out");

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Cutscene.MergeFacial", "LORVIVIO.Pipeline.Animation.Cutscene.MergeFacial",
                "--inputdir", Path.Combine(root, "in"), "--outputdir", output, "--cutfile", cut,
                "--cutfanimcombine", AnimationProgram.Tool("cutfanimcombine"), "--animcombine", AnimationProgram.Tool("animcombine"),
                "--animedit", AnimationProgram.Tool("animedit"), "--clipedit", AnimationProgram.Tool("clipedit"));

            Assert.Equal(0, exit);
            // Each body animation with a face animation was merged with it; the camera, which has none, is copied.
            Assert.Equal("hero face", File.ReadAllText(Path.Combine(output, "hero.anim")));
            Assert.Equal("villain face", File.ReadAllText(Path.Combine(output, "villain.anim")));
            Assert.Equal("villain clip", File.ReadAllText(Path.Combine(output, "villain.clip")));
            Assert.Equal("camera", File.ReadAllText(Path.Combine(output, "camera.anim")));
        }
    }
}
