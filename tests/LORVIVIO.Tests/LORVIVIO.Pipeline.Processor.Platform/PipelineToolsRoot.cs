using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Pipeline.Engine;
using LORVIVIO.Interop.Incredibuild;
using LORVIVIO.Tests.Configuration;
using Xunit;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace LORVIVIO.Tests.PipelineProcessors
{
    /// <summary>
    /// A copy of toolsroot/ whose branch names a Ragebuilder for its Win64 target (the platform processors ask
    /// the target for it) and whose targets are enabled, as RS_TOOLSROOT; the processors are loaded from the test's folder.
    /// Its ironlib/lib is a link to the tests' folder (the Ragebuilder, XGE and pack stand-ins) and ironlib/bin one to
    /// the repository's bin folder (the texture export stand-in), for builds through the engine.
    /// </summary>
    internal sealed class PipelineToolsRoot : IDisposable
    {
        private const string Ragebuilder =
            "<Rage><Ragebuilders><CommonArgs>-nopopups</CommonArgs><Ragebuilder platform=\"Win64\">" +
            "<Executable>$(toolsroot)/ironlib/lib/ragebuilder.exe</Executable><Arguments>-nopopups</Arguments>" +
            "</Ragebuilder></Ragebuilders></Rage>";

        private readonly string m_saved;

        /// <summary>The copy's program folders and what they link to.</summary>
        private static readonly string[][] Links = {
            new[] { "ironlib/lib", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') },
            new[] { "ironlib/bin", Path.GetFullPath(Path.Combine(ToolsRoot.Directory, "..", "bin")) } };

        public PipelineToolsRoot()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "108-toolsroot-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.TopDirectoryOnly)
                .Concat(new[] { "etc", "project" }.SelectMany(d => Directory.GetFiles(Path.Combine(ToolsRoot.Directory, d), "*", SearchOption.AllDirectories))))
            {
                string target = Path.Combine(this.Root, file.Substring(ToolsRoot.Directory.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string project = Path.Combine(this.Root, "project", "project.xml");
            File.WriteAllText(project, File.ReadAllText(project).Replace("<Name>dev</Name>", "<Name>dev</Name>" + Ragebuilder));
            Directory.CreateDirectory(Path.Combine(this.Root, "ironlib"));
            foreach (string[] link in Links)
                Shell("ln", "-s", link[1], Path.Combine(this.Root, link[0]));

            m_saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", this.Root);
            this.Config = ConfigFactory.CreateConfig(NullLog.Default);
            this.Branch = this.Config.Projects.Single().Branches["dev"];
            foreach (ITarget target in this.Branch.Targets.Values)
                target.Enabled = true;
            this.Tree = Factory.CreateEmptyTree(this.Branch);
            this.Processors = new ProcessorCollection(this.Config);
            this.Param = new EngineParameters(this.Branch, EngineFlags.Default, null, BuildType.All,
                LogFactory.CreateUniversalLog("108-test"));
        }

        public string Root { get; private set; }
        public IConfig Config { get; private set; }
        public IBranch Branch { get; private set; }
        public IContentTree Tree { get; private set; }
        public ProcessorCollection Processors { get; private set; }
        public IEngineParameters Param { get; private set; }

        public IProcessor Processor(string name)
        {
            return this.Processors.GetProcessor(name);
        }

        /// <summary>
        /// Writes a file (making its folder) and returns its path.
        /// </summary>
        public string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Builds the process with a new engine (XGE jobs run by the stand-in); the build's result, or null if it
        /// has not ended within two minutes.
        /// </summary>
        public bool? Build(IProcess process)
        {
            Environment.SetEnvironmentVariable(Incredibuild.INSTALL_DIR_VARIABLE, AppDomain.CurrentDomain.BaseDirectory);
            Engine2 engine = new Engine2(this.Branch, EngineFlags.XGE | EngineFlags.ContentTree, new[] { LORVIVIO.Platform.Platform.Win64 });
            IInput input = new BuildInput(this.Branch);
            input.RawProcesses.Add(process);
            Task<bool> task = Task.Run(() =>
            {
                IEnumerable<IOutput> outputs;
                TimeSpan time;
                return engine.Build(ref input, out outputs, out time);
            });
            return task.Wait(TimeSpan.FromMinutes(2)) ? task.Result : (bool?)null;
        }

        private static void Shell(string program, params string[] args)
        {
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(program, String.Join(" ", args.Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", m_saved);
            // The links go first, so that deleting the copy cannot reach the folders they link to.
            foreach (string[] link in Links)
                Shell("rm", Path.Combine(this.Root, link[0]));
            try { Directory.Delete(this.Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
