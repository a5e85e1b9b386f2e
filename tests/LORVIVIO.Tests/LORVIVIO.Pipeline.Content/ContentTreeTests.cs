/*
 * Exercises the pipeline's content tree against the dev branch of the RS_TOOLSROOT configuration.
 * One test loads the tree that GraphCollection reads from the tools root's content.xml; the others
 * start from Factory.CreateEmptyTree and create nodes and processes by hand. They check that
 * directory nodes are shared per path and wildcard, that archive and static directories hold what
 * they matched, and how processes relate through dependencies and execution order. Tests that
 * touch disk work in a fresh temporary folder that is deleted in finally.
 */
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.GraphML;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Content.Algorithm;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.Configuration;
using Xunit;
using Directory = LORVIVIO.Pipeline.Content.Directory;
using File = System.IO.File;

namespace LORVIVIO.Tests.PipelineContent
{
    /// <summary>
    /// Being in the RS_TOOLSROOT collection, these tests run one after another with the other tests
    /// of that collection rather than in parallel with them.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ContentTreeTests
    {
        /// <summary>
        /// Evaluated on each access; Single() throws unless the configuration holds exactly one
        /// project, and the branch is looked up by the name "dev".
        /// </summary>
        private static IBranch Branch
        {
            get { return ToolsRoot.Config.Projects.Single().Branches["dev"]; }
        }

        /// <summary>
        /// The tree resolves the graphs against the dev branch, so the paths checked below are
        /// built from Branch.Export and Branch.Processed.
        /// </summary>
        private static IContentTree LoadTree()
        {
            GraphCollection graphs = new GraphCollection(ToolsRoot.FullPath("etc", "content", "content.xml"));
            return Factory.CreateTree(Branch, graphs);
        }

        [Fact]
        public void TreeFromContentXmlAndItsIncludeIsSearchedByProcessorAndInput()
        {
            IContentTree tree = LoadTree();

            // Exactly two processes are expected: the map preprocess and the asset pack processor
            // that are checked below.
            Assert.Equal(2, tree.Processes.Count());
            string export = Path.Combine(Branch.Export, "levels", "testbed", "testbed_01.zip");
            Assert.True(tree.IsFile(export));
            // The node made for the export path is the one passed to the search by input on the
            // next line.
            IContentNode exportNode = tree.CreateFile(export);

            IProcess preprocess = tree.FindProcessesWithInput(exportNode).Single();
            Assert.Equal("LORVIVIO.Pipeline.Processor.Map.PreProcess", preprocess.ProcessorClassName);
            Assert.Same(preprocess, tree.FindProcessesOfType("LORVIVIO.Pipeline.Processor.Map.PreProcess").Single());
            Assert.Equal(RebuildType.Always, preprocess.Rebuild);
            string processed = ((IFilesystemNode)preprocess.Outputs.Single()).AbsolutePath;
            // The output path comes back full and lower-cased, so the expected path goes through
            // GetFullPath and ToLower the same way.
            Assert.Equal(Path.GetFullPath(Path.Combine(Branch.Processed, "levels", "testbed", "testbed_01.zip")).ToLower(), processed);

            IProcess pack = tree.FindProcessesOfType("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor").Single();
            IFilesystemNode schedule = (IFilesystemNode)pack.Inputs.Single();
            Assert.Equal(Path.GetFullPath(Path.Combine(Branch.Export, "data", "data_pack.xml")).ToLower(), schedule.AbsolutePath);
        }

        [Fact]
        public void DirectoryNodesAreSharedPerPathAndWildcard()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            string path = Path.Combine(Branch.Export, "data");

            IContentNode meta = tree.CreateDirectory(path, "*.meta", false);

            // Asking again with the same path and wildcard returns the same node, while another
            // wildcard at that path makes a second node, so the path then lists two directories.
            Assert.Same(meta, tree.CreateDirectory(path, "*.meta", false));
            Assert.NotSame(meta, tree.CreateDirectory(path, "*.xml", false));
            Assert.Equal(2, tree.GetDirectories(path).Count());
        }

        [Fact]
        public void RegexDirectoryIsMadeAtAPathThatHoldsAPlainDirectory()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            string path = Path.Combine(Branch.Export, "data");
            IContentNode plain = tree.CreateDirectory(path, "*.meta", false);

            // The arguments are the path, the wildcard "*.*", the pattern "a.*" and the flag; a
            // plain directory already at the path does not stop a RegexDirectory from being made.
            IContentNode regex = tree.CreateRegexDirectory(path, "*.*", "a.*", false);

            Assert.IsType<RegexDirectory>(regex);
            // GetDirectories lists both nodes in the order they were created.
            Assert.Equal(new[] { plain, regex }, tree.GetDirectories(path));
        }

        [Fact]
        public void ProcessWithAForcedOutputIsCloned()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            IContentNode output = tree.CreateFile(Path.Combine(Branch.Processed, "a.zip"));
            // The flag is set on the output node, yet the clone made later is asserted to report
            // it itself.
            output.Parameters.Add(Constants.Force_Create_If_Empty, true);
            Process process = (Process)tree.CreateProcess("P", new[] { tree.CreateFile(Path.Combine(Branch.Export, "a.txt")) }, new[] { output });

            Process clone = process.Clone();

            Assert.True(clone.HasParameter(Constants.Force_Create_If_Empty));
        }

        [Fact]
        public void DirectoryInANestedArchiveListsOnlyItsOwnTopLevelEntries()
        {
            string dir = Path.Combine(Path.GetTempPath(), "093-archive-" + Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                string archive = Path.Combine(dir, "outer.zip");
                // The inner zip holds dir/a.txt (5 bytes), dir/sub/b.txt (7) and dirx/c.txt (9),
                // whose folder name starts with "dir"; it is stored as inner.zip inside outer.zip.
                using (MemoryStream inner = new MemoryStream())
                {
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                    {
                        zip.AddEntry("dir/a.txt", new byte[5]);
                        zip.AddEntry("dir/sub/b.txt", new byte[7]);
                        zip.AddEntry("dirx/c.txt", new byte[9]);
                        zip.Save(inner);
                    }
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                    {
                        zip.AddEntry("inner.zip", inner.ToArray());
                        zip.Save(archive);
                    }
                }
                IContentTree tree = Factory.CreateEmptyTree(Branch);

                // "|" separates the outer archive, the archive nested in it and the folder inside
                // that.
                IArchiveFilesystemNode node = (IArchiveFilesystemNode)tree.CreateArchiveDirectory(archive + "|inner.zip|dir");

                // 5 is only a.txt: adding b.txt in the subfolder would give 12, and adding c.txt,
                // which shares the "dir" prefix, would give 14 or 21.
                Assert.Equal(5, node.GetSize());
            }
            finally
            {
                System.IO.Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StaticDirectoryKeepsTheFilesMatchedWhenItWasMadeAndReplacesTheDirectoryInProcesses()
        {
            string dir = Path.Combine(Path.GetTempPath(), "093-static-" + Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "a.meta"), "a");
                File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
                IContentTree tree = Factory.CreateEmptyTree(Branch);
                // The wildcard matches a.meta and not b.txt.
                IContentNode directory = tree.CreateDirectory(dir, "*.meta", false);
                IProcess process = tree.CreateProcess("P", new[] { directory }, new[] { tree.CreateFile(Path.Combine(dir, "out.zip")) });

                // c.meta is written after the static directory is made, so it must not show up
                // among its inputs.
                StaticDirectory fixedDir = (StaticDirectory)tree.CreateStaticDirectoryFromDirectory(directory);
                File.WriteAllText(Path.Combine(dir, "c.meta"), "c");

                Assert.Equal(new[] { "a" }, fixedDir.EvaluateInputs().Select(n => n.Name));
                // The static directory replaces the original as the process's input, and the
                // original is given the Removed_Content parameter.
                Assert.Same(fixedDir, process.Inputs.Single());
                Assert.True(directory.HasParameter(Constants.Removed_Content));
            }
            finally
            {
                System.IO.Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void BuildRequiredDependenciesLeaveOutProcessesReplacedByTheirPrebuild()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            IContentNode export = tree.CreateFile(Path.Combine(Branch.Export, "a.zip"));
            IContentNode processed = tree.CreateFile(Path.Combine(Branch.Processed, "a.zip"));
            IContentNode built = tree.CreateFile(Path.Combine(Branch.Processed, "a.rpf"));
            IProcess producer = tree.CreateProcess("Producer", new[] { export }, new[] { processed });
            IProcess consumer = tree.CreateProcess("Consumer", new[] { processed }, new[] { built });

            // Consumer reads the file that producer writes, so producer is its one dependency.
            Assert.Same(producer, consumer.DependsOn(DependencyTrackMode.OnlyBuildRequired).Single());
            // Once producer is discarded, OnlyBuildRequired drops it, while Immediate still
            // reports the link from the output to the input.
            producer.State = ProcessState.Discard;
            Assert.Empty(consumer.DependsOn(DependencyTrackMode.OnlyBuildRequired));
            Assert.Same(producer, consumer.DependsOn(DependencyTrackMode.Immediate).Single());
        }

        [Fact]
        public void ExecutionOrderPutsAProcessAfterItsDependencyAmongUnrelatedProcesses()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            IContentNode processed = tree.CreateFile(Path.Combine(Branch.Processed, "a.zip"));
            IProcess producer = tree.CreateProcess("Producer", new[] { tree.CreateFile(Path.Combine(Branch.Export, "a.zip")) }, new[] { processed });
            IProcess consumer = tree.CreateProcess("Consumer", new[] { processed }, new[] { tree.CreateFile(Path.Combine(Branch.Processed, "a.rpf")) });
            IProcess other = tree.CreateProcess("Other", new[] { tree.CreateFile(Path.Combine(Branch.Export, "b.zip")) }, new[] { tree.CreateFile(Path.Combine(Branch.Processed, "b.zip")) });
            // Two unrelated processes share the name "Other". The list starts with consumer and
            // ends with producer, so the sort has to move them past each other.
            IProcess another = tree.CreateProcess("Other", new[] { tree.CreateFile(Path.Combine(Branch.Export, "c.zip")) }, new[] { tree.CreateFile(Path.Combine(Branch.Processed, "c.zip")) });
            System.Collections.Generic.List<IProcess> order = new System.Collections.Generic.List<IProcess> { consumer, other, another, producer };

            // Only the relative order of producer and consumer is asserted; the unrelated
            // processes may end up anywhere.
            order.Sort(new ProcessExecOrderComparer());

            Assert.True(order.IndexOf(producer) < order.IndexOf(consumer));
        }

        [Fact]
        public void RecursiveDependenciesOfTwoProcessesThatConsumeEachOthersOutputsListEachOnce()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            IContentNode a = tree.CreateFile(Path.Combine(Branch.Processed, "a.zip"));
            IContentNode b = tree.CreateFile(Path.Combine(Branch.Processed, "b.zip"));
            // A cycle: first reads b and writes a, while second reads a and writes b.
            IProcess first = tree.CreateProcess("First", new[] { b }, new[] { a });
            IProcess second = tree.CreateProcess("Second", new[] { a }, new[] { b });
            // Maps each output to the process that writes it, for the DependsOn overload that is
            // given producers explicitly.
            System.Collections.Generic.IDictionary<IContentNode, System.Collections.Generic.ICollection<IProcess>> producers =
                new System.Collections.Generic.Dictionary<IContentNode, System.Collections.Generic.ICollection<IProcess>> { { a, new[] { first } }, { b, new[] { second } } };

            // Despite the cycle, all three calls end and list second then first, each once; first
            // itself appears because the cycle leads back to it.
            Assert.Equal(new[] { second, first }, first.DependsOn(DependencyTrackMode.Recursive));
            Assert.Equal(new[] { second, first }, first.DependsOn(producers, DependencyTrackMode.Recursive));
            Assert.Equal(new[] { second, first }, first.DependencyFor(DependencyTrackMode.Recursive));
        }
    }
}
