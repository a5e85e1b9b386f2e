/*
 * Drives the instance placement processor's Prepare with processes built by hand in the Prebuilt
 * state, so no prebuild runs first. Section fills in every parameter these processes carry: scene
 * dependencies, enabled placement types, cache directory and additions path. It also derives the
 * input and output names from the section name. The tests then read back the configuration written
 * as instance_placement_0.xml, or inspect the returned task group and the log.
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
    /// <summary>
    /// The instance placement processor's Prepare: each map section's scene becomes a placement job on the
    /// section's processed collision, found in the content tree by its file name.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class InstancePlacementProcessorTests
    {
        private const string Name = "LORVIVIO.Pipeline.Processor.Map.InstancePlacement.InstancePlacement";

        /// <summary>
        /// A prebuilt placement process of a section's scene, as the instance placement preprocess makes it.
        /// </summary>
        private static IProcess Section(PipelineToolsRoot root, IProcessor processor, string section)
        {
            string cache = Path.Combine(root.Root, "cache");
            // The cache directory is made on disk up front, because the first test reads the
            // placement configuration back from it after Prepare.
            Directory.CreateDirectory(cache);
            IProcess process = root.Tree.CreateProcess(processor,
                new[] { root.Tree.CreateFile(Path.Combine(root.Root, "processed", section + ".xml")) },
                new[] { root.Tree.CreateFile(Path.Combine(cache, section + "_preload.xml")), root.Tree.CreateDirectory(Path.Combine(cache, section)) });
            process.Parameters["additional_scene_xml_dependencies"] = new List<IContentNode>();
            // Only the Grass placement type is enabled.
            process.Parameters["Enabled Instance Placement Types"] = new List<object> { "Grass" };
            process.Parameters["Processed Cache Directory"] = cache;
            process.Parameters[Constants.ManifestProcess_InstancePlacementProcessorAdditions] = Path.Combine(cache, section + "_additions.xml");
            // Marking the process Prebuilt lets it go straight into Prepare, as if the preprocess
            // had already run.
            process.State = ProcessState.Prebuilt;
            return process;
        }

        [Fact]
        public void SectionIsPlacedOnItsOwnCollisionNotOnOneWhoseNameEndsLikeIt()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor processor = root.Processor(Name);
                // A second collision whose name also ends with a_collision.zip. A lookup that
                // matched on the name's ending could pick this file, and the assert below would
                // then fail.
                root.Tree.CreateFile(Path.Combine(root.Root, "processed", "xa_collision.zip"));
                string collision = ((LORVIVIO.Pipeline.Content.File)root.Tree.CreateFile(Path.Combine(root.Root, "processed", "a_collision.zip"))).AbsolutePath;

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                // Section a is the only section, so its collision must be the file a_collision.zip
                // made above.
                Assert.True(processor.Prepare(root.Param, new[] { Section(root, processor, "a") }, out tools, out tasks));

                InstancePlacementSerialiserConfig config = new InstancePlacementSerialiserConfig(Path.Combine(root.Root, "cache", "instance_placement_0.xml"));
                Assert.Equal(collision, config.Tasks.Single().Inputs.Single().CollisionFilename);
            }
        }

        [Fact]
        public void SectionWithoutCollisionInTheContentTreeIsLeftOutWithAnError()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor processor = root.Processor(Name);
                // Only section a gets a collision file; section b has none in the content tree.
                root.Tree.CreateFile(Path.Combine(root.Root, "processed", "a_collision.zip"));

                IEnumerable<ITool> tools;
                IEnumerable<ITask> tasks;
                // Prepare still returns true although section b has no collision; the failure
                // shows up in the log, not in the return value.
                Assert.True(processor.Prepare(root.Param, new[] { Section(root, processor, "a"), Section(root, processor, "b") }, out tools, out tasks));

                // The single job in the group is captioned with index 0, which shows that b was
                // left out rather than given a job of its own.
                Assert.Equal("Instance Placement Processor 0", ((ITaskJobGroup)tasks.Single()).Tasks.Cast<ITaskJob>().Single().Caption);
                Assert.True(root.Param.Log.HasErrors);
            }
        }
    }
}
