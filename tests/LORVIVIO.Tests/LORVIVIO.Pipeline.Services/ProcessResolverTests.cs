/*
 * Checks that ProcessResolver maps input paths onto processes already in the content tree. One
 * process takes the export "models" folder and another takes a single meta file under "data", both
 * through the same platform processor. Resolving both paths must give back exactly those two
 * processes.
 */
using System.IO;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Services;
using LORVIVIO.Tests.PipelineProcessors;
using Xunit;

namespace LORVIVIO.Tests.PipelineServices
{
    /// <summary>
    /// Resolves the files of a build into the content tree's processes, as the engine does before it builds.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ProcessResolverTests
    {
        [Fact]
        public void EachInputResolvesOnlyToItsOwnProcesses()
        {
            using (PipelineToolsRoot root = new PipelineToolsRoot())
            {
                IProcessor rage = root.Processor("LORVIVIO.Pipeline.Processor.Platform.Rage");
                string models = Path.Combine(root.Branch.Export, "models");
                IProcess fromDirectory = root.Tree.CreateProcess(rage, new[] { root.Tree.CreateDirectory(models) },
                    new[] { root.Tree.CreateDirectory(Path.Combine(root.Branch.Processed, "models")) });
                string meta = Path.Combine(root.Branch.Export, "data", "a.meta");
                IProcess fromFile = root.Tree.CreateProcess(rage, new[] { root.Tree.CreateFile(meta) },
                    new[] { root.Tree.CreateFile(Path.Combine(root.Branch.Processed, "data", "a.meta")) });

                // The expected order follows the input order, and the meta file, which lies
                // outside "models", must not also match the directory process.
                Assert.Equal(new[] { fromDirectory, fromFile }, ProcessResolver.Resolve(root.Param, root.Tree, new[] { models, meta }));
            }
        }
    }
}
