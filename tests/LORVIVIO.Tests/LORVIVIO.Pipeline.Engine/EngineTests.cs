/*
 * Each test gets its own scratch copy of the tools root, holding its top-level files and its etc
 * and project folders, plus a bin folder with a freshly compiled two-pass processor and an
 * ironlib/lib symbolic link to the test output folder. The dev branch is then loaded from that
 * copy. Tests drive Engine2 through the Build helpers, which run the build on a thread-pool task
 * and return null instead of failing if it has not finished within a minute. Some tests build
 * content-tree files by path; others hand the engine an input whose raw processes are created in
 * an empty tree. The constructor sets process-wide environment variables, and the RS_TOOLSROOT
 * collection keeps xUnit from running this class alongside other classes in that collection.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ionic.Zip;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Incredibuild;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Pipeline.Engine;
using LORVIVIO.Tests.Configuration;
using Microsoft.CSharp;
using Xunit;

namespace LORVIVIO.Tests.PipelineEngine
{
    /// <summary>
    /// The engine builds the content tree of a copy of toolsroot/ through the processors beside the tests (and
    /// one compiled into the copy's tools bin folder), its XGE build run by the xgConsole stand-in (also beside
    /// the tests); the copy's ironlib/lib, where the build finds its programs, is a link to the tests' folder.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// A processor whose prebuild takes two passes (the first only moves its process on, as processors do
        /// that sync dependencies first) and that builds locally.
        /// </summary>
        private const string TwoPassProcessorSource = @"
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Interop.Incredibuild.XGE;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;

namespace EngineTestProcessors
{
    [Export(typeof(IProcessor))]
    public class TwoPassProcessor : ProcessorBase, IProcessorWithLocalBuild
    {
        public TwoPassProcessor() : base(""Two pass"") { }

        public override bool Prebuild(IEngineParameters param, IProcess process, IProcessorCollection processors,
            IContentTree owner, out IEnumerable<IContentNode> syncDependencies, out IEnumerable<IProcess> resultantProcesses)
        {
            syncDependencies = new List<IContentNode>();
            resultantProcesses = new List<IProcess>();
            if (ProcessState.Created == process.State)
            {
                process.State = ProcessState.Prebuilding;
                return true;
            }
            ProcessBuilder builder = new ProcessBuilder(this, owner);
            foreach (IContentNode input in process.Inputs)
                builder.Inputs.Add(input);
            foreach (IContentNode output in process.Outputs)
                builder.Outputs.Add(output);
            IProcess build = builder.ToProcess();
            build.State = ProcessState.Prepared;
            process.State = ProcessState.Complete;
            resultantProcesses = new List<IProcess>() { build };
            return true;
        }

        public override bool Prepare(IEngineParameters param, IEnumerable<IProcess> processes,
            out IEnumerable<ITool> tools, out IEnumerable<ITask> tasks)
        {
            tools = new ITool[0];
            tasks = new ITask[0];
            return true;
        }

        public bool BuildLocal(IEngineParameters param, IEnumerable<IProcess> processes)
        {
            foreach (IProcess process in processes)
                foreach (IFilesystemNode output in process.Outputs)
                    System.IO.File.WriteAllText(output.AbsolutePath, ""built"");
            return true;
        }
    }
}";

        /// <summary>
        /// Root of the scratch copy; the GUID in its name keeps each test instance's copy apart.
        /// </summary>
        private readonly string _root;
        /// <summary>
        /// Not readonly because a test edits the copied levels.xml and reloads the branch so the
        /// edit is seen.
        /// </summary>
        private IBranch _branch;
        /// <summary>
        /// Asset pack zip in the branch's Processed folder, which the schedule tests read and
        /// timestamp.
        /// </summary>
        private readonly string _zip;

        public EngineTests()
        {
            _root = Path.Combine(Path.GetTempPath(), "095-toolsroot-" + Guid.NewGuid().ToString("N"));
            // Only the top-level files and everything under etc and project are copied; bin and
            // ironlib are built fresh below.
            foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.TopDirectoryOnly)
                .Concat(new[] { "etc", "project" }.SelectMany(d => Directory.GetFiles(Path.Combine(ToolsRoot.Directory, d), "*", SearchOption.AllDirectories))))
            {
                // The +1 drops the separator after the root, e.g. root /r/tools and file
                // /r/tools/etc/a.xml give etc/a.xml under _root.
                string target = Path.Combine(_root, file.Substring(ToolsRoot.Directory.Length + 1));
                // Creates any nested folder for the file; it does nothing if the folder already
                // exists.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(Path.Combine(_root, "bin"));
            // The two-pass test creates a process for EngineTestProcessors.TwoPassProcessor, and
            // this assembly supplies that class.
            Compile(TwoPassProcessorSource, Path.Combine(_root, "bin", "EngineTestProcessors.dll"));
            Directory.CreateDirectory(Path.Combine(_root, "ironlib"));
            // The trailing slash is trimmed so the link's target is the folder path itself; ln
            // means the tests need a Unix-like system.
            Shell("ln", "-s", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), Path.Combine(_root, "ironlib", "lib"));

            // The branch comes from the copy; the settings read through RS_TOOLSROOT stay the repository's.
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            // Points the build tool's install-folder variable at the test folder, so the XGE
            // console program is looked up beside the tests.
            Environment.SetEnvironmentVariable(Incredibuild.INSTALL_DIR_VARIABLE, AppDomain.CurrentDomain.BaseDirectory);
            // Single throws unless the copy defines exactly one project, and the indexer requires
            // that project to have a dev branch.
            _branch = ConfigFactory.CreateWritableConfig(NullLog.Default, _root).Projects.Single().Branches["dev"];
            _zip = Path.Combine(_branch.Processed, "data.zip");
        }

        /// <summary>
        /// Runs once after each test, because xUnit creates a new instance of the class per test.
        /// </summary>
        public void Dispose()
        {
            // Log files of the build that are written when they are finalized go into the copy first.
            GC.Collect();
            // Waiting for finalizers makes any late log writes happen before the copy is deleted
            // rather than during Delete.
            GC.WaitForPendingFinalizers();
            // The link goes first, so that deleting the copy cannot reach the tests' folder.
            Shell("rm", Path.Combine(_root, "ironlib", "lib"));
            // Deletes recursively and throws on failure, so a copy that cannot be removed fails
            // the test.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Each argument is wrapped in double quotes without escaping, so arguments must not
        /// contain quotes themselves.
        /// </summary>
        private static void Shell(string program, params string[] args)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, String.Join(" ", args.Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
            {
                process.WaitForExit();
                // A non-zero exit, such as rm finding no link, fails the test.
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static void Compile(string source, string output)
        {
            // Compiles to a file at the given path, not in memory.
            CompilerParameters options = new CompilerParameters { OutputAssembly = output };
            options.ReferencedAssemblies.Add("System.dll");
            // MEF is loaded by its full name so the [Export] attribute in the source resolves
            // against the 4.0 framework assembly.
            options.ReferencedAssemblies.Add(Assembly.Load("System.ComponentModel.Composition, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089").Location);
            foreach (string name in new[] { "LORVIVIO.Pipeline.Core", "LORVIVIO.Pipeline.Content", "LORVIVIO.Base", "LORVIVIO.Configuration", "LORVIVIO.Interop.Incredibuild", "LORVIVIO.Platform" })
                options.ReferencedAssemblies.Add(Assembly.Load(name).Location);
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(options, source);
                // All compiler errors are joined into the assertion message, so a broken source
                // shows every error at once.
                Assert.False(results.Errors.HasErrors, string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
            }
        }

        /// <summary>
        /// Runs a build with a new engine; its result, or null if it has not ended within a minute.
        /// </summary>
        private bool? Build(Func<Engine2, bool> build)
        {
            // Uses the current _branch, so a reload in a test is picked up.
            return Build(_branch, build);
        }

        private static bool? Build(IBranch branch, Func<Engine2, bool> build, EngineFlags flags = EngineFlags.XGE | EngineFlags.ContentTree)
        {
            // Every engine here builds for Win64 only.
            Engine2 engine = new Engine2(branch, flags, new[] { LORVIVIO.Platform.Platform.Win64 });
            Task<bool> task = Task.Run(() => build(engine));
            // Wait returns false after a minute, giving null; the task is not cancelled and keeps
            // running. A faulted build makes Wait throw an AggregateException rather than return
            // false.
            return task.Wait(TimeSpan.FromMinutes(1)) ? task.Result : (bool?)null;
        }

        /// <summary>
        /// Builds a file of the content tree with a new engine; the build's result, or null if it has not ended
        /// within a minute.
        /// </summary>
        private bool? Build(params string[] path)
        {
            // The path parts are joined with Path.Combine, e.g. (Export, "data", "data_pack.xml")
            // becomes Export/data/data_pack.xml.
            return Build(engine =>
            {
                IEnumerable<IOutput> outputs;
                TimeSpan time;
                // The outputs and elapsed time are discarded; only the success flag matters.
                return engine.Build(new[] { Path.Combine(path) }, out outputs, out time);
            });
        }

        private bool? BuildSchedule()
        {
            return Build(_branch.Export, "data", "data_pack.xml");
        }

        [Fact]
        public void AssetPackScheduleOfTheContentTreeIsBuiltIntoItsZip()
        {
            // Comparing with true tells a failed build (false) apart from a timeout (null).
            Assert.Equal(true, BuildSchedule());

            using (ZipFile zip = ZipFile.Read(_zip))
            {
                // Ordinal ordering fixes the expected order: "docs/readme.txt" sorts first because
                // 'd' comes before 'v'.
                Assert.Equal(new[] { "docs/readme.txt", "vehicles.meta", "weapons.meta" },
                    zip.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void UpToDateZipEndsTheBuildWithoutBuildingItAgain()
        {
            Assert.Equal(true, BuildSchedule());
            DateTime built = File.GetLastWriteTimeUtc(_zip);

            Assert.Equal(true, BuildSchedule());
            // An unchanged last-write time shows the second build left the zip untouched.
            Assert.Equal(built, File.GetLastWriteTimeUtc(_zip));
        }

        [Fact]
        public void TwoLockedBuildsAtOnceBothEnd()
        {
            // The second build waits for the engine lock that the first holds; the first build's thread lives on.
            Func<bool?> build = () => Build(_branch, engine =>
            {
                IEnumerable<IOutput> outputs;
                TimeSpan time;
                return engine.Build(new[] { Path.Combine(_branch.Export, "data", "data_pack.xml") }, out outputs, out time);
            }, EngineFlags.XGE | EngineFlags.ContentTree | EngineFlags.AcquireEngineLock);
            // Both builds start at once; .Result blocks on each, and each has its own one-minute
            // limit, so a deadlock on the lock shows up as null.
            Task<bool?> first = Task.Run(build);
            Task<bool?> second = Task.Run(build);

            Assert.Equal(true, first.Result);
            Assert.Equal(true, second.Result);
        }

        [Fact]
        public void RpfOfExportFilesIsBuiltWithItsManifestThroughThePlatformProcessors()
        {
            // The copy's Win64 target is enabled (project local file) and names its Ragebuilder.
            string meta = Path.Combine(_root, "Configuration.meta");
            // Only the copy's Configuration.meta is edited; the local file is named right after
            // the main configuration file name.
            File.WriteAllText(meta, File.ReadAllText(meta).Replace("</ConfigurationFilename>",
                "</ConfigurationFilename><LocalConfigurationFilename>$(root)/project.local.xml</LocalConfigurationFilename>"));
            File.WriteAllText(Path.Combine(_root, "project", "project.local.xml"), "<local><branches default=\"dev\"><branch name=\"dev\">" +
                "<targets><target platform=\"win64\" enabled=\"true\" /></targets></branch></branches></local>");
            string project = Path.Combine(_root, "project", "project.xml");
            // The Ragebuilder executable resolves under ironlib/lib, which is the link to the test
            // folder.
            File.WriteAllText(project, File.ReadAllText(project).Replace("<Name>dev</Name>", "<Name>dev</Name><Rage><Ragebuilders>" +
                "<Ragebuilder platform=\"Win64\"><Executable>$(toolsroot)/ironlib/lib/ragebuilder.exe</Executable>" +
                "<Arguments>-nopopups</Arguments></Ragebuilder></Ragebuilders></Rage>"));
            // The branch is reloaded because _branch was read before these edits.
            IBranch branch = ConfigFactory.CreateWritableConfig(NullLog.Default, _root).Projects.Single().Branches["dev"];

            IContentTree tree = LORVIVIO.Pipeline.Content.Factory.CreateEmptyTree(branch);
            // The archive goes into the Win64 target's resource folder.
            string rpf = Path.Combine(branch.Targets[LORVIVIO.Platform.Platform.Win64].ResourcePath, "data.rpf");
            IInput input = new BuildInput(branch);
            // One raw process: the named platform processor, the two export meta files as inputs,
            // and a Win64 asset as its output.
            input.RawProcesses.Add(tree.CreateProcess("LORVIVIO.Pipeline.Processor.Platform.RpfCreateProcessor",
                new[] { "weapons.meta", "vehicles.meta" }.Select(f => tree.CreateFile(Path.Combine(branch.Export, "data", f))),
                new[] { tree.CreateAsset(rpf, LORVIVIO.Platform.Platform.Win64) }));

            Assert.Equal(true, Build(branch, engine =>
            {
                IEnumerable<IOutput> outputs;
                TimeSpan time;
                // Passed by ref, so the engine may replace the input.
                return engine.Build(ref input, out outputs, out time);
            }));
            using (ZipFile archive = ZipFile.Read(rpf))
            {
                Assert.Contains("weapons.meta", archive.EntryFileNames);
                Assert.Contains("vehicles.meta", archive.EntryFileNames);
                // The manifest, made by the manifest program and converted for the platform, is packed too.
                Assert.Contains(archive.EntryFileNames, n => n.Contains("_data_win64_manifest."));
            }
        }

        [Fact]
        public void ProcessorPrebuildingInTwoPassesIsCalledAgainAndItsProcessBuilt()
        {
            IContentTree tree = LORVIVIO.Pipeline.Content.Factory.CreateEmptyTree(_branch);
            string output = Path.Combine(_branch.Processed, "two_pass.txt");
            // BuildLocal writes the output straight with File.WriteAllText, which fails if its
            // folder does not exist.
            Directory.CreateDirectory(_branch.Processed);
            IInput input = new BuildInput(_branch);
            input.RawProcesses.Add(tree.CreateProcess("EngineTestProcessors.TwoPassProcessor",
                new[] { tree.CreateFile(Path.Combine(_branch.Export, "two_pass.txt")) }, new[] { tree.CreateFile(output) }));

            Assert.Equal(true, Build(engine =>
            {
                IEnumerable<IOutput> outputs;
                TimeSpan time;
                return engine.Build(ref input, out outputs, out time);
            }));
            // Only BuildLocal writes "built", so this shows the second prebuild pass produced a
            // process that then ran.
            Assert.Equal("built", File.ReadAllText(output));
        }

        [Fact]
        public void ProcessWhoseProcessorIsNotLoadedFailsTheBuild()
        {
            // The testbed map's export zip names a processor that no assembly exports.
            string levels = Path.Combine(_root, "etc", "content", "levels.xml");
            // Renames the processor in the copied levels.xml only.
            File.WriteAllText(levels, File.ReadAllText(levels).Replace("LORVIVIO.Pipeline.Processor.Map.PreProcess", "TestProcessors.Missing"));
            // Reloaded so the engine reads the edited content definition.
            _branch = ConfigFactory.CreateWritableConfig(NullLog.Default, _root).Projects.Single().Branches["dev"];
            // False, not null: the missing processor must end the build with a failure rather than
            // a hang.
            Assert.Equal(false, Build(_branch.Export, "levels", "testbed", "testbed_01.zip"));
        }
    }
}
