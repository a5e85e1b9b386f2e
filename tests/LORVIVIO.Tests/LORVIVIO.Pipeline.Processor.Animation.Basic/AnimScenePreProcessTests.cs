/*
 * Calls the anim scene preprocessor's Prebuild directly within a PipelineToolsRoot. The root
 * supplies the branch folders, content tree, parameters and processor set the call uses. The input
 * is a process with a recursive *.pso.meta directory and a single RPF output. The first test
 * checks the one process Prebuild emits, the flattened copies that process takes as inputs, and
 * the state left on the original process. The second runs Prebuild twice over the same folder and
 * checks that a scene deleted between passes is not packed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;
using Content = LORVIVIO.Pipeline.Content;

namespace LORVIVIO.Tests.PipelineAnimationProcessors
{
    /// <summary>
    /// The anim scene preprocessor as the engine runs it: the anim scenes of an exported folder are copied
    /// under flat names (their path below the leading path, slashes made underscores) and handed to the rage
    /// preprocessor that packs the RPF.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class AnimScenePreProcessTests
    {
        [Fact]
        public void AnimScenesAreFlattenedAndPackedByTheRagePreprocessor()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // The scenes sit in subfolders of anim_scenes so that their relative path has
                // something to fold into the flat name.
                string scenes = Path.Combine(root.Branch.Export, "anim", "anim_scenes");
                root.Write(Path.Combine(scenes, "bar", "fight.pso.meta"), "<fight />");
                root.Write(Path.Combine(scenes, "club", "dance.pso.meta"), "<dance />");
                IContentNode rpf = root.Tree.CreateFile(Path.Combine(root.Branch.Processed, "anim", "anim_scenes.rpf"));
                IProcessor processor = root.Processor("LORVIVIO.Pipeline.Processor.Animation.Basic.AnimScenePreProcess");
                // The directory input is recursive with a *.pso.meta filter, so files in both
                // subfolders are found.
                IProcess process = root.Tree.CreateProcess(processor, new[] { root.Tree.CreateDirectory(scenes, "*.pso.meta", true) }, new[] { rpf });

                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                // Prebuild is reached through ProcessorBase and returns sync and resultant as out
                // parameters; only resultant is examined.
                Assert.True(((ProcessorBase)processor).Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));

                IProcess pack = resultant.Single();
                Assert.Equal("LORVIVIO.Pipeline.Processor.Platform.RagePreprocessor", pack.ProcessorClassName);
                Assert.Same(rpf, pack.Outputs.Single());
                // Sorting the full paths puts _bar_ before _club_, so index 1 is the dance copy.
                // The relative path bar/fight.pso.meta becomes _bar_fight.pso.meta, because the
                // leading separator becomes the leading underscore.
                string[] flattened = pack.Inputs.Select(i => ((Content.File)i).AbsolutePath).OrderBy(f => f).ToArray();
                Assert.Equal(new[] { "_bar_fight.pso.meta", "_club_dance.pso.meta" }, flattened.Select(Path.GetFileName));
                // Reading the copy shows the content was written out, not only renamed in the
                // tree.
                Assert.Equal("<dance />", File.ReadAllText(flattened[1]));
                // The original process is left Ignored, so only the emitted pack process does the
                // work.
                Assert.Equal(ProcessState.Ignored, process.State);
            }
        }

        [Fact]
        public void AnimSceneDeletedSinceTheLastBuildIsNotPackedAgain()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                string scenes = Path.Combine(root.Branch.Export, "anim", "anim_scenes");
                root.Write(Path.Combine(scenes, "bar", "fight.pso.meta"), "<fight />");
                // Write returns the full path, kept so this scene can be deleted after the first
                // pass.
                string dance = root.Write(Path.Combine(scenes, "club", "dance.pso.meta"), "<dance />");
                IContentNode rpf = root.Tree.CreateFile(Path.Combine(root.Branch.Processed, "anim", "anim_scenes.rpf"));
                IProcessor processor = root.Processor("LORVIVIO.Pipeline.Processor.Animation.Basic.AnimScenePreProcess");
                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                Assert.True(((ProcessorBase)processor).Prebuild(root.Param, root.Tree.CreateProcess(processor,
                    new[] { root.Tree.CreateDirectory(scenes, "*.pso.meta", true) }, new[] { rpf }), root.Processors, root.Tree, out sync, out resultant));

                // The source is removed after the first pass already made its flattened copy, so
                // the second pass has to skip that copy.
                File.Delete(dance);
                Assert.True(((ProcessorBase)processor).Prebuild(root.Param, root.Tree.CreateProcess(processor,
                    new[] { root.Tree.CreateDirectory(scenes, "*.pso.meta", true) }, new[] { rpf }), root.Processors, root.Tree, out sync, out resultant));

                // Only the surviving scene's copy reaches the pack process.
                Assert.Equal(new[] { "_bar_fight.pso.meta" }, resultant.Single().Inputs.Select(i => Path.GetFileName(((Content.File)i).AbsolutePath)));
            }
        }
    }
}
