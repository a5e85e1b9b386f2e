/*
 * Compiles a small MEF processor from source into the bin folder of a temporary copy of the test
 * toolsroot, points RS_TOOLSROOT at that copy, and builds a configuration from it, so
 * ProcessorCollection finds the compiled processor. One test checks lookup by class name,
 * description, flags and filtering. The other runs a prebuild over several processes at once and
 * checks what it reports for each. The environment variable is restored and the copy removed
 * afterwards, even on failure.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Pipeline.Core.Extensions;
using LORVIVIO.Tests.Configuration;
using Microsoft.CSharp;
using Xunit;
using File = System.IO.File;

namespace LORVIVIO.Tests.PipelineCore
{
    /// <summary>
    /// Processors are MEF plug-ins found in the tools bin folder: these tests compile one into the bin folder of
    /// a copy of toolsroot/.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ProcessorCollectionTests
    {
        /// <summary>
        /// Prebuild makes one new process per input through ProcessBuilder, marks the original
        /// process Complete, reports its inputs as sync dependencies, and returns true only when
        /// the process has an "ok" parameter.
        /// </summary>
        private const string ProcessorSource = @"
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Attributes;

namespace TestProcessors
{
    [Export(typeof(IProcessor))]
    [ProcessorFlags(ProcessorFlags.Preprocessor | ProcessorFlags.PrebuildLocalOnly)]
    public class SplitProcessor : ProcessorBase
    {
        public SplitProcessor() : base(""Split"") { }

        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            List<IProcess> result = new List<IProcess>();
            foreach (IContentNode input in process.Inputs)
            {
                ProcessBuilder builder = new ProcessBuilder(""TestProcessors.SplitProcessor"", processors, owner);
                builder.Inputs.Add(input);
                result.Add(builder.ToProcess());
            }
            process.State = ProcessState.Complete;
            syncDependencies = process.Inputs;
            resultantProcesses = result;
            return (process.HasParameter(""ok""));
        }
    }
}";

        /// <summary>
        /// Copies every file of the toolsroot, keeping relative paths, so the compiled DLL lands in
        /// a private bin folder and the shared toolsroot is left as it is.
        /// </summary>
        private static void WithProcessorToolsRoot(Action<IConfig> test)
        {
            string root = Path.Combine(Path.GetTempPath(), "094-toolsroot-" + Path.GetRandomFileName());
            string saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            try
            {
                foreach (string file in System.IO.Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories))
                {
                    // Length + 1 also strips the separator after the root folder, leaving a path
                    // relative to it.
                    string target = Path.Combine(root, file.Substring(ToolsRoot.Directory.Length + 1));
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string bin = Path.Combine(root, "bin");
                System.IO.Directory.CreateDirectory(bin);
                Compile(Path.Combine(bin, "TestProcessors.dll"));

                Environment.SetEnvironmentVariable("RS_TOOLSROOT", root);
                // The configuration is built only after RS_TOOLSROOT points at the copy, so it
                // reads the copy.
                test(ConfigFactory.CreateConfig(NullLog.Default));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
                // Failures to delete the copy are ignored, for instance while the loaded plug-in
                // file is still held open, so cleanup cannot hide the test's own result.
                try { System.IO.Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        private static void Compile(string output)
        {
            CompilerParameters options = new CompilerParameters { OutputAssembly = output };
            options.ReferencedAssemblies.Add("System.dll");
            // MEF is loaded by its full name to get its location, so the Export attribute in the
            // source resolves.
            options.ReferencedAssemblies.Add(Assembly.Load("System.ComponentModel.Composition, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089").Location);
            foreach (string name in new[] { "LORVIVIO.Pipeline.Core", "LORVIVIO.Pipeline.Content", "LORVIVIO.Base", "LORVIVIO.Configuration", "LORVIVIO.Interop.Incredibuild", "LORVIVIO.Platform" })
                options.ReferencedAssemblies.Add(Assembly.Load(name).Location);
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(options, ProcessorSource);
                // On failure the assertion message lists every compiler error.
                Assert.False(results.Errors.HasErrors, string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
            }
        }

        [Fact]
        public void ProcessorIsFoundByItsClassNameWithItsFlags()
        {
            WithProcessorToolsRoot(config =>
            {
                ProcessorCollection processors = new ProcessorCollection(config);

                IProcessor processor = processors.GetProcessor("TestProcessors.SplitProcessor");

                Assert.NotNull(processor);
                Assert.Equal("Split", processor.Description);
                // The description comes from the base constructor and the flags from the
                // ProcessorFlags attribute in the compiled source.
                Assert.Equal(ProcessorFlags.Preprocessor | ProcessorFlags.PrebuildLocalOnly, processor.GetFlags());
                Assert.Null(processors.GetProcessor("TestProcessors.Missing"));
                // A filter that rejects the processor's name must leave it out of the collection.
                Assert.Empty(new ProcessorCollection(config, p => p.Name != "TestProcessors.SplitProcessor")
                    .Where(p => p.Name == "TestProcessors.SplitProcessor"));
            });
        }

        [Fact]
        public void PrebuildOfSeveralProcessesKeepsEachProcessSyncDependenciesAndFailsIfOneFails()
        {
            WithProcessorToolsRoot(config =>
            {
                ProcessorCollection processors = new ProcessorCollection(config);
                IProcessor processor = processors.GetProcessor("TestProcessors.SplitProcessor");
                IBranch branch = config.Projects.Single().Branches["dev"];
                IContentTree tree = Factory.CreateEmptyTree(branch);
                IContentNode a = tree.CreateFile(Path.Combine(branch.Export, "a.txt"));
                IContentNode b = tree.CreateFile(Path.Combine(branch.Export, "b.txt"));
                // first has inputs a and b and gets the "ok" parameter; second has only b and no
                // "ok", so its prebuild returns false.
                IProcess first = tree.CreateProcess(processor, new[] { a, b }, new IContentNode[0]);
                first.SetParameter("ok", true);
                IProcess second = tree.CreateProcess(processor, new[] { b }, new IContentNode[0]);
                IEngineParameters param = new EngineParameters(branch, EngineFlags.Default, null, BuildType.All,
                    LogFactory.CreateUniversalLog("094-test"));

                IDictionary<IProcess, IEnumerable<IContentNode>> sync;
                IEnumerable<IProcess> resultant;
                // Trace: first yields 2 new processes and second yields 1, giving 3; one false
                // result makes the combined prebuild false, while each process keeps its own sync
                // dependencies.
                bool result = processor.Prebuild(param, new[] { first, second }, processors, tree, out sync, out resultant);

                Assert.False(result);
                Assert.Equal(new[] { a, b }, sync[first]);
                Assert.Equal(new[] { b }, sync[second]);
                Assert.Equal(3, resultant.Count());
                Assert.All(resultant, p => Assert.Equal(ProcessState.Initialised, p.State));
                Assert.Equal(ProcessState.Complete, first.State);
            });
        }
    }
}
