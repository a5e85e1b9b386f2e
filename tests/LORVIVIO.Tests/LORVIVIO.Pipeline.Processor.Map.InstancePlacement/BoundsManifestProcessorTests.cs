/*
 * Checks that the bounds manifest processor turns a process into a serialiser configuration.
 * Prebuild returns the process inputs as the files to sync. Prepare then stores its job on the
 * process under the ProcessXGE_Task parameter. The configuration written into the processed cache
 * directory must list only the zip input as a collision file and the process output as the
 * manifest file to write.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services.Metadata;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;

namespace LORVIVIO.Tests.MapProcessors
{
    [Collection("RS_TOOLSROOT")]
    public class BoundsManifestProcessorTests
    {
        private const string Name = "LORVIVIO.Pipeline.Processor.Map.InstancePlacement.InstancePlacementBoundsManifestProcessor";

        [Fact]
        public void ZipInputsOfAProcessGoIntoTheBoundsManifestConfigurationOfItsJob()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor processor = root.Processor(Name);
                IContentNode zip = root.Tree.CreateFile(Path.Combine(root.Root, "export", "map_a.zip"));
                IContentNode xml = root.Tree.CreateFile(Path.Combine(root.Root, "export", "map_a.xml"));
                IContentNode manifest = root.Tree.CreateFile(Path.Combine(root.Root, "cache", "bounds_manifest.xml"));
                IProcess process = root.Tree.CreateProcess(processor, new[] { zip, xml }, new[] { manifest });
                // The configuration path expected below is rooted in this same cache directory, so
                // the two must agree.
                process.Parameters["Processed Cache Directory"] = Path.Combine(root.Root, "cache");

                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                Assert.True(((ProcessorBase)processor).Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));
                // Both inputs are synced, even though only the zip becomes a task input further
                // down.
                Assert.Equal(new[] { zip, xml }, sync);

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(processor.Prepare(root.Param, resultant, out tools, out tasks));
                ITaskJob job = (ITaskJob)process.Parameters[Constants.ProcessXGE_Task];
                // Expected configuration with index 0. Assert.Contains on two strings checks that
                // this path appears somewhere inside the job's parameter string, not that the
                // string equals it.
                string config = Path.Combine(root.Root, "cache", "instance_placement_bounds_0.xml");
                Assert.Contains(config, job.Parameters);

                InstancePlacementSerialiserTask task = new InstancePlacementSerialiserConfig(config).Tasks.Single();
                // Only the zip's absolute path is a collision input, so the xml input is dropped
                // when the configuration is written.
                Assert.Equal(new[] { ((LORVIVIO.Pipeline.Content.File)zip).AbsolutePath }, task.Inputs.Select(i => i.CollisionFilename));
                Assert.Equal(((LORVIVIO.Pipeline.Content.File)manifest).AbsolutePath, task.Outputs.Single().OutputFile);
            }
        }
    }
}
