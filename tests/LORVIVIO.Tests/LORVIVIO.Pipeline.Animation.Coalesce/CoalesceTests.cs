/*
 * Runs the coalesce program over two clip lists that share the walk animation. It checks that each
 * list gets an output folder named compression@skeleton@additive, with additive written as 0 or 1,
 * and that the folder holds that list's clips prefixed with the folder's name.
 */
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.Animation
{
    [Collection("RS_TOOLSROOT")]
    public class CoalesceTests
    {
        [Fact]
        public void EachClipListGetsItsOwnCoalescedFolder()
        {
            // A dot in the folder's name; the biped clips get the DOF injection (animquery, animedit).
            string root = Path.Combine(Path.GetTempPath(), "coalesce.v2-" + System.Guid.NewGuid().ToString("N"));
            string walk = AnimationProgram.Write(root, "in/walk.anim", "walk");
            string run = AnimationProgram.Write(root, "in/run.anim", "run");
            AnimationProgram.Write(root, "in/cliplists.xml",
                "<Lists><List><Compression>default</Compression><Skeleton>biped.skel</Skeleton><Additive>false</Additive>" +
                "<Clips><Clip>" + walk + "</Clip><Clip>" + run + "</Clip></Clips></List>" +
                "<List><Compression>high</Compression><Skeleton>face.skel</Skeleton><Additive>true</Additive>" +
                "<Clips><Clip>" + walk + "</Clip></Clips></List></Lists>");
            // The DOF file lists skeletons by name; face.skel is not among them.
            string dof = AnimationProgram.Write(root, "dof.xml", "<Skeletons><Item>biped.skel</Item></Skeletons>");
            Directory.CreateDirectory(Path.Combine(root, "out"));

            int exit = AnimationProgram.Run("LORVIVIO.Pipeline.Animation.Coalesce", "LORVIVIO.Pipeline.Animation.Coalesce",
                "--coalesce", AnimationProgram.Tool("coalesce"), "--combine", AnimationProgram.Tool("animcombine"),
                "--edit", AnimationProgram.Tool("animedit"), "--query", AnimationProgram.Tool("animquery"),
                "--inputdir", Path.Combine(root, "in"), "--outputdir", Path.Combine(root, "out"),
                "--framelimit", "100", "--dofinjection", dof);

            Assert.Equal(0, exit);
            // The first list, with default compression, the biped skeleton and additive false,
            // gives default@biped@0, and run is in that list.
            Assert.True(File.Exists(Path.Combine(root, "out", "default@biped@0", "default@biped@0_run.anim")));
            Assert.True(File.Exists(Path.Combine(root, "out", "high@face@1", "high@face@1_walk.anim")));
            // The second list names only walk, so run gets no file in high@face@1, even though
            // both lists read the same input folder.
            Assert.False(File.Exists(Path.Combine(root, "out", "high@face@1", "high@face@1_run.anim")));
        }
    }
}
