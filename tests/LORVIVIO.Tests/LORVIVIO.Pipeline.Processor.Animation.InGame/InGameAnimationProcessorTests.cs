/*
 * Exercises the in-game animation processors through a PipelineToolsRoot. The first test writes a
 * compression template, a compression file pointing at it and the preprocessor's parameter file
 * pointing at that. It then runs Prebuild twice on one clip group folder. The first pass returns a
 * file to sync. The second returns the chain's processes, checked by class and by how the last two
 * connect. The other tests check the coalesce step's Prepare result and the post-process step's
 * log parsing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;
using Content = LORVIVIO.Pipeline.Content;

namespace LORVIVIO.Tests.PipelineAnimationProcessors
{
    /// <summary>
    /// The in-game animation processors as the engine runs them: the preprocessor expands a clip group folder
    /// into the clip dictionary, coalesce, compression and post-process chain packed by the rage preprocessor,
    /// and the step processors make the XGE tasks that run the animation programs.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class InGameAnimationProcessorTests
    {
        [Fact]
        public void ClipGroupIsExpandedIntoTheChainPackedIntoItsRpf()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // Files are written in dependency order: the template first, so its returned path
                // can go into compression.xml, whose path then goes into the parameter file.
                string settings = root.Write(Path.Combine(root.Root, "etc", "config", "anim", "compression_templates", "default.txt"), "max 1");
                string compression = root.Write(Path.Combine(root.Root, "etc", "config", "anim", "compression.xml"),
                    "<compression><platform name=\"default\" settings=\"" + settings + "\" /></compression>");
                // The parameter file is named after the preprocessor's full class name under
                // etc/processors and sets CompressionFile and DefaultSkel.
                root.Write(Path.Combine(root.Root, "etc", "processors", "LORVIVIO.Pipeline.Processor.Animation.InGame.PreProcess.xml"),
                    "<Parameters><Parameter name=\"CompressionFile\" type=\"string\" value=\"" + compression + "\" />" +
                    "<Parameter name=\"DefaultSkel\" type=\"string\" value=\"$(assets)/anim/skeletons/player.skel\" /></Parameters>");
                string group = Path.Combine(root.Branch.Export, "anim", "ingame", "misc");
                // The clip holds plain text; its .icd.zip name is what the directory filter
                // selects.
                root.Write(Path.Combine(group, "idle.icd.zip"), "zip");
                IContentNode rpf = root.Tree.CreateFile(Path.Combine(root.Branch.Processed, "anim", "ingame", "misc.rpf"));
                IProcessor processor = root.Processor("LORVIVIO.Pipeline.Processor.Animation.InGame.PreProcess");
                IProcess process = root.Tree.CreateProcess(processor, new[] { root.Tree.CreateDirectory(group, "*.icd.zip") }, new[] { rpf });
                process.State = ProcessState.Created; // as the content tree gives it

                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                // The first pass only asks for the dictionary mods file.
                Assert.True(((ProcessorBase)processor).Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));
                // That sync file is dictionary_mods.xml; the second call on the same process then
                // returns the chain.
                Assert.Equal("dictionary_mods.xml", Path.GetFileName(((Content.File)sync.Single()).AbsolutePath));
                Assert.True(((ProcessorBase)processor).Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));

                // The common prefix is stripped and the names sorted, so exactly these five
                // processors must appear, in any order.
                Assert.Equal(new[] { "Animation.Common.ClipDictionaryProcessor", "Animation.Common.Compression",
                    "Animation.InGame.Coalesce", "Animation.InGame.PostProcess", "Platform.RagePreprocessor" },
                    resultant.Select(p => p.ProcessorClassName.Replace("LORVIVIO.Pipeline.Processor.", "")).OrderBy(n => n));
                IProcess pack = resultant.Single(p => p.ProcessorClassName.EndsWith("RagePreprocessor"));
                Assert.Same(rpf, pack.Outputs.Single());
                IProcess post = resultant.Single(p => p.ProcessorClassName.EndsWith("PostProcess"));
                // The post-process output is the pack's only input, so the RPF receives just the
                // end of the chain.
                Assert.Same(post.Outputs.Single(), pack.Inputs.Single());
                // The group process ends as Discard, its work handed to the chain.
                Assert.Equal(ProcessState.Discard, process.State);
            }
        }

        [Fact]
        public void CoalesceTaskRunsTheCoalesceProgramOnTheProcessFolders()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                // Neither folder is created by the test; Prepare only needs their paths.
                string input = Path.Combine(root.Root, "cache", "iga", "idle", "wr");
                string output = Path.Combine(root.Root, "cache", "iga", "idle", "cp");
                IProcessor processor = root.Processor("LORVIVIO.Pipeline.Processor.Animation.InGame.Coalesce");
                IProcess process = root.Tree.CreateProcess(processor, new[] { root.Tree.CreateDirectory(input) }, new[] { root.Tree.CreateDirectory(output) });

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(processor.Prepare(root.Param, new[] { process }, out tools, out tasks));

                Assert.Equal("LORVIVIO.Pipeline.Animation.Coalesce.exe", Path.GetFileName(tools.Single().Path));
                TaskJob task = (TaskJob)tasks.Single();
                // The task refers to the very tool object Prepare returned.
                Assert.Same(tools.Single(), task.Tool);
                Assert.Contains("--inputdir \"" + input + "\"", task.Parameters);
                Assert.Contains("--outputdir \"" + output + "\"", task.Parameters);
                Assert.Contains("--taskname \"" + task.Name + "\"", task.Parameters);
                // Prepare also stores the task on the process under the ProcessXGE_Task parameter.
                Assert.Same(task, process.GetParameter(Constants.ProcessXGE_Task, null));
            }
        }

        [Fact]
        public void ToolOutputWithAnErrorLineFailsTheStep()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor processor = root.Processor("LORVIVIO.Pipeline.Processor.Animation.InGame.PostProcess");
                // A TASK header and a [warn] line leave the log passing; a single [error] line
                // makes ParseLog return false.
                Assert.True(processor.ParseLog(root.Param, new[] { "TASK: Animation_PostProcess_1", "[warn] slow" }));
                Assert.False(processor.ParseLog(root.Param, new[] { "[error] Prepared/Grouped data missing" }));
            }
        }
    }
}
