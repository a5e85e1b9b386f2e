/*
 * Checks that ProcessBuilder turns a processor class name, its input and output nodes and its
 * parameters into a process that is added to the content tree, and that when a processor
 * collection is supplied, a class name missing from it yields no process and leaves the tree
 * unchanged.
 */
using System.IO;
using System.Linq;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.PipelineContent
{
    /// <summary>
    /// In the RS_TOOLSROOT collection because the branch comes from the shared toolsroot
    /// configuration.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ProcessBuilderTests
    {
        private static IBranch Branch
        {
            get { return ToolsRoot.Config.Projects.Single().Branches["dev"]; }
        }

        [Fact]
        public void ToProcessMakesTheProcessInTheTreeWithItsNodesAndParameters()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            IContentNode input = tree.CreateFile(Path.Combine(Branch.Export, "a.txt"));
            IContentNode output = tree.CreateFile(Path.Combine(Branch.Processed, "a.zip"));
            ProcessBuilder builder = new ProcessBuilder("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", tree);
            builder.Inputs.Add(input);
            builder.Outputs.Add(output);
            builder.Parameters.Add(Constants.Asset_ZipPath, "data/a.txt");

            // The built process is the one object now in the tree, carrying the same node
            // instances, the parameter and the Initialised state.
            IProcess process = builder.ToProcess();

            Assert.Same(process, tree.Processes.Single());
            Assert.Equal("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", process.ProcessorClassName);
            Assert.Same(input, process.Inputs.Single());
            Assert.Same(output, process.Outputs.Single());
            Assert.Equal("data/a.txt", process.GetParameter(Constants.Asset_ZipPath, ""));
            Assert.Equal(ProcessState.Initialised, process.State);
        }

        [Fact]
        public void ToProcessGivesNoProcessForAProcessorMissingFromTheCollection()
        {
            IContentTree tree = Factory.CreateEmptyTree(Branch);
            // With a collection given, the class name is looked up in it; an unknown name makes
            // ToProcess return null and add nothing to the tree.
            ProcessBuilder builder = new ProcessBuilder("No.Such.Processor", new ProcessorCollection(ToolsRoot.Config), tree);
            builder.Inputs.Add(tree.CreateFile(Path.Combine(Branch.Export, "a.txt")));

            Assert.Null(builder.ToProcess());
            Assert.Empty(tree.Processes);
        }
    }
}
