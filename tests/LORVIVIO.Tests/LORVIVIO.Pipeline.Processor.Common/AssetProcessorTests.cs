/*
 * Checks that the asset processor's Prepare builds a job only from processes whose output is a
 * file. Two processes share one input and one CopyAsset operation list and differ only in a file
 * versus a directory output. After Prepare, the file process holds the single task under its XGE
 * task parameter, and the directory process has no such entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.AssetProcessor;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;

namespace LORVIVIO.Tests.CommonProcessors
{
    /// <summary>
    /// The asset processor's Prepare: its processes go, with their operations, inputs and output, into the
    /// configurations of its jobs.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class AssetProcessorTests
    {
        [Fact]
        public void ProcessWithoutAFileOutputIsLeftOutOfTheJobs()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor processor = root.Processor("LORVIVIO.Pipeline.Processor.Common.AssetProcessor");
                // The config cache directory is set under the test root before Prepare runs.
                processor.Parameters["Config Cache Directory"] = Path.Combine(root.Root, "cache");
                IContentNode input = root.Tree.CreateFile(root.Write(Path.Combine(root.Root, "export", "a.idr.zip"), "a"));
                // CopyAsset with an empty node list; the same dictionary instance is put on both
                // processes.
                Dictionary<Operation, IEnumerable<IContentNode>> operations = new Dictionary<Operation, IEnumerable<IContentNode>>
                    { { Operation.CopyAsset, new IContentNode[0] } };
                IProcess withFile = root.Tree.CreateProcess(processor, new[] { input },
                    new[] { root.Tree.CreateFile(Path.Combine(root.Root, "processed", "a.idr.zip")) });
                IProcess withDirectory = root.Tree.CreateProcess(processor, new[] { input },
                    new[] { root.Tree.CreateDirectory(Path.Combine(root.Root, "processed", "a")) });
                foreach (IProcess process in new[] { withFile, withDirectory })
                    process.Parameters[Constants.AssetProcessor_Operations] = operations;

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                // Prepare still returns true while leaving the directory process out, and exactly
                // one task results.
                Assert.True(processor.Prepare(root.Param, new[] { withFile, withDirectory }, out tools, out tasks));
                Assert.Same(tasks.Single(), withFile.Parameters[Constants.ProcessXGE_Task]);
                Assert.False(withDirectory.Parameters.ContainsKey(Constants.ProcessXGE_Task));
            }
        }
    }
}
