using System;
using System.IO;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Content;
using LORVIVIO.Pipeline.Core;
using LORVIVIO.Pipeline.Core.Build;
using LORVIVIO.Tests.Configuration;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace LORVIVIO.Tests.PipelineProcessors
{
    /// <summary>
    /// A copy of toolsroot/ whose branch names a Ragebuilder for its Win64 target (the platform processors ask
    /// the target for it) and whose targets are enabled, as RS_TOOLSROOT; the processors are loaded from the test's folder.
    /// </summary>
    internal sealed class PipelineToolsRoot : IDisposable
    {
        private const string Ragebuilder =
            "<Rage><Ragebuilders><CommonArgs>-nopopups</CommonArgs><Ragebuilder platform=\"Win64\">" +
            "<Executable>$(toolsroot)/ironlib/lib/ragebuilder.exe</Executable><Arguments>-nopopups</Arguments>" +
            "</Ragebuilder></Ragebuilders></Rage>";

        private readonly string m_saved;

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

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", m_saved);
            try { Directory.Delete(this.Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
