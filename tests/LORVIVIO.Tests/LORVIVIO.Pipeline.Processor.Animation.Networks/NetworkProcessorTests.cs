/*
 * Follows the network pipeline from preprocess to task. Prebuild of the network preprocessor runs
 * on an export folder with two .imvf files, then Prebuild and Prepare of the make-network
 * processor run on the compile processes it returned. The compile processes' outputs must be
 * exactly the pack process's inputs. The test ends at the task arguments for one network.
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
    /// The animation network processors as the engine runs them: a directory of exported networks becomes one
    /// make-network process a file, each compiling into the processed folder, and one RPF packing them.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class NetworkProcessorTests
    {
        /// <summary>
        /// Namespace prefix joined with each class name to look processors up.
        /// </summary>
        private const string Ns = "LORVIVIO.Pipeline.Processor.Animation.Networks.";

        [Fact]
        public void NetworkDirectoryIsCompiledFileByFileAndPacked()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                string networks = Path.Combine(root.Branch.Export, "anim", "networks");
                root.Write(Path.Combine(networks, "walk.imvf"), "walk");
                root.Write(Path.Combine(networks, "run.imvf"), "run");
                IProcess process = root.Tree.CreateProcess(root.Processor(Ns + "NetworkPreProcess"),
                    new[] { root.Tree.CreateDirectory(networks) },
                    new[] { root.Tree.CreateFile(Path.Combine(root.Branch.Processed, "anim", "networks.rpf")) });

                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                Assert.True(((ProcessorBase)root.Processor(Ns + "NetworkPreProcess")).Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));

                // The compile processes are picked out by class name from everything Prebuild
                // returned.
                List<IProcess> compile = resultant.Where(p => p.ProcessorClassName == Ns + "MakeNetworkProccessor").ToList();
                // Each compile process has one file output, the network's base name with .mrf,
                // e.g. walk.imvf gives walk.mrf.
                string[] mrfs = compile.Select(p => ((Content.File)p.Outputs.Single()).AbsolutePath).OrderBy(f => f).ToArray();
                Assert.Equal(new[] { "run.mrf", "walk.mrf" }, mrfs.Select(Path.GetFileName));
                // Every compiled network lands under the branch's processed folder.
                Assert.All(mrfs, f => Assert.StartsWith(root.Branch.Processed, f));
                IProcess pack = resultant.Single(p => p.ProcessorClassName == "LORVIVIO.Pipeline.Processor.Platform.RpfCreateProcessor");
                // The pack's inputs, sorted, equal the compiled outputs exactly.
                Assert.Equal(mrfs, pack.Inputs.Select(i => ((Content.File)i).AbsolutePath).OrderBy(f => f));
                // The preprocess itself ends as Discard once its work is split into the compile
                // and pack processes.
                Assert.Equal(ProcessState.Discard, process.State);

                IProcessor makeNetwork = root.Processor(Ns + "MakeNetworkProccessor");
                // Each compile process is prebuilt on its own before Prepare receives them all
                // together.
                foreach (IProcess compileProcess in compile)
                    Assert.True(((ProcessorBase)makeNetwork).Prebuild(root.Param, compileProcess, root.Processors, root.Tree, out sync, out resultant));
                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(makeNetwork.Prepare(root.Param, compile, out tools, out tasks));
                // Tasks are told apart by caption, the network name followed by " - MoVE".
                TaskJob walk = tasks.Cast<TaskJob>().Single(t => t.Caption == "walk - MoVE");
                // Parameters are the source file and the output, joined by a space without quotes;
                // sorting put walk.mrf at index 1, after run.mrf.
                Assert.Equal(Path.Combine(networks, "walk.imvf") + " " + mrfs[1], walk.Parameters);
                // Both tasks share one makenetwork tool.
                Assert.EndsWith("makenetwork.exe", tools.Single().Path);
            }
        }
    }
}
