/*
 * For each cutscene step processor, calls Prepare on one process with an input and an output
 * directory. The test expects a single tool and a single XGE task. Each pair maps a processor
 * class suffix to the program in its executable's name, and the two need not match: MergeSubtitles
 * runs MergeSubtitle and Finalise runs FinaliseCutfile. The task's parameters must quote both
 * folders, and every step but SliceDice must have made its output folder during Prepare.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;

namespace LORVIVIO.Tests.PipelineAnimationProcessors
{
    /// <summary>
    /// The cutscene animation step processors as the engine prepares them: each makes one XGE task that runs
    /// its cutscene program on the process's folders, the output folder made beforehand.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class CutsceneAnimationProcessorTests
    {
        [Theory]
        [InlineData("Concatenation", "CutsceneConcatenation")]
        [InlineData("ConcatenationLighting", "CutsceneConcatenationLighting")]
        [InlineData("Merge", "CutsceneMerge")]
        [InlineData("MergeFacial", "MergeFacial")]
        [InlineData("MergeLights", "MergeLights")]
        [InlineData("MergeSubtitles", "MergeSubtitle")]
        [InlineData("InjectDof", "InjectDof")]
        [InlineData("InjectPrefix", "InjectPrefix")]
        [InlineData("Section", "Section")]
        [InlineData("Finalise", "FinaliseCutfile")]
        [InlineData("PostProcess", "Postprocess")]
        [InlineData("SliceDice", "SliceDice")]
        public void StepRunsItsCutsceneProgramOnTheProcessFolders(string step, string program)
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // Input is the scene's rebuild folder and output a folder named after the step in
                // lower case, e.g. InjectDof gives injectdof; the test creates neither.
                string input = Path.Combine(root.Root, "cache", "cuts", "scene_a", "rebuild");
                string output = Path.Combine(root.Root, "cache", "cuts", "scene_a", step.ToLower());
                IProcessor processor = root.Processor("LORVIVIO.Pipeline.Processor.Animation.Cutscene." + step);
                IProcess process = root.Tree.CreateProcess(processor, new[] { root.Tree.CreateDirectory(input) },
                    new[] { root.Tree.CreateDirectory(output) });

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(processor.Prepare(root.Param, new[] { process }, out tools, out tasks));

                // Only the file name is compared, so where the tool sits under the tools root does
                // not matter.
                Assert.Equal("LORVIVIO.Pipeline.Animation.Cutscene." + program + ".exe", Path.GetFileName(tools.Single().Path));
                TaskJob task = (TaskJob)tasks.Single();
                Assert.Contains("--inputdir \"" + input + "\"", task.Parameters);
                Assert.Contains("--outputdir \"" + output + "\"", task.Parameters);
                // SliceDice is not held to the output folder rule.
                if (step != "SliceDice")
                    Assert.True(Directory.Exists(output));
            }
        }
    }
}
