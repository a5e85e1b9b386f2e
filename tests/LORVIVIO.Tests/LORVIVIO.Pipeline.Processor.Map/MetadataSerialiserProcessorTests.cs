/*
 * Checks the metadata serialiser processor from prebuild to runnable task. A scene xml process is
 * prebuilt, and Prepare turns it into a grouped job that runs
 * LORVIVIO.Pipeline.MapExportMetadata.exe with a --config argument. The configuration named by the
 * job's SourceFile must list the scene as input and the directory output as the output directory.
 * A second test skips prebuild and marks two processes Prebuilt, each with its own combine
 * document path, then checks that Prepare keeps them in separate jobs.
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
    public class MetadataSerialiserProcessorTests
    {
        private const string Name = "LORVIVIO.Pipeline.Processor.Map.MetadataSerialiser";

        [Fact]
        public void PrebuiltSceneIsWrittenIntoAConfigurationThatTheSerialiserJobRuns()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor processor = root.Processor(Name);
                // The cache directory is set on the processor's own parameters here, rather than
                // on each process as in the bounds manifest test.
                processor.Parameters["Processed Cache Directory"] = Path.Combine(root.Root, "cache");
                IContentNode scene = root.Tree.CreateFile(Path.Combine(root.Branch.Export, "levels", "test", "map_a.xml"));
                IContentNode imapDir = root.Tree.CreateDirectory(Path.Combine(root.Root, "cache", "map_a"));
                IProcess process = root.Tree.CreateProcess(processor, new[] { scene }, new[] { imapDir });

                IEnumerable<IContentNode> sync;
                IEnumerable<IProcess> resultant;
                Assert.True(((ProcessorBase)processor).Prebuild(root.Param, process, root.Processors, root.Tree, out sync, out resultant));
                // Prebuild yields exactly one process, in the Prebuilt state, and that process is
                // what Prepare takes next.
                Assert.Equal(ProcessState.Prebuilt, resultant.Single().State);

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(processor.Prepare(root.Param, resultant, out tools, out tasks));
                // Prepare returns one task group that holds exactly one job for the single scene.
                ITaskJob job = ((ITaskJobGroup)tasks.Single()).Tasks.Cast<ITaskJob>().Single();
                Assert.Contains("--config", job.Parameters);
                Assert.EndsWith("LORVIVIO.Pipeline.MapExportMetadata.exe", tools.Single().Path);

                // The job's SourceFile is the configuration path. Reading it back gives the single
                // serialiser task, which is cast to reach its Inputs and OutputDirectory.
                MapMetadataSerialiserTask task = (MapMetadataSerialiserTask)new MapMetadataSerialiserConfig(job.SourceFile).Tasks.Single();
                Assert.Equal(new[] { ((LORVIVIO.Pipeline.Content.File)scene).AbsolutePath }, task.Inputs);
                Assert.Equal(((LORVIVIO.Pipeline.Content.Directory)imapDir).AbsolutePath, task.OutputDirectory);
            }
        }

        [Fact]
        public void ScenesOfTwoCombineDocumentsWithoutTheLodFlagGoIntoTwoJobs()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor processor = root.Processor(Name);
                processor.Parameters["Processed Cache Directory"] = Path.Combine(root.Root, "cache");
                List<IProcess> processes = new List<IProcess>();
                foreach (string map in new[] { "map_a", "map_b" })
                {
                    IProcess process = root.Tree.CreateProcess(processor,
                        new[] { root.Tree.CreateFile(Path.Combine(root.Branch.Export, "levels", "test", map + ".xml")) },
                        new[] { root.Tree.CreateDirectory(Path.Combine(root.Root, "cache", map)) });
                    // Each map gets a different combine document path, and neither process has a
                    // lod parameter.
                    process.Parameters["metadata_asset_combine_document_pathname"] = Path.Combine(root.Root, "cache", map + "_combine.xml");
                    process.State = ProcessState.Prebuilt;
                    processes.Add(process);
                }

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                Assert.True(processor.Prepare(root.Param, processes, out tools, out tasks));
                // Two processes with different combine documents give two jobs in the one group,
                // not one shared job.
                Assert.Equal(2, ((ITaskJobGroup)tasks.Single()).Tasks.Count);
            }
        }
    }
}
