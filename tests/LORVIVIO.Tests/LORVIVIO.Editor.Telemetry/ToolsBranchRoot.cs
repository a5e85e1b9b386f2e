using System;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Tests.EditorTelemetry
{
    /// <summary>
    /// A scratch copy of toolsroot/ whose Configuration.meta names the copy itself as the tools
    /// branch root, so the loaded config has a current tools branch: toolsroot/ names it as
    /// $(toolsroot), which the tools branch reads without expanding. Used in the "RS_TOOLSROOT"
    /// collection; RS_TOOLSROOT is put back once the config is loaded.
    /// </summary>
    internal sealed class ToolsBranchRoot : IDisposable
    {
        private readonly string _directory =
            Path.Combine(Path.GetTempPath(), "057-scratch-" + Guid.NewGuid().ToString("N"));

        public ToolsBranchRoot()
        {
            string source = LORVIVIO.Tests.Configuration.ToolsRoot.Directory;
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(_directory, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            string meta = Path.Combine(_directory, "Configuration.meta");
            File.WriteAllText(meta, File.ReadAllText(meta).Replace(
                "<RootDirectory>$(toolsroot)</RootDirectory>", "<RootDirectory>" + _directory + "</RootDirectory>"));

            string previous = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", _directory);
            try
            {
                this.Config = ConfigFactory.CreateConfig(NullLog.Default);
            }
            finally
            {
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", previous);
            }
        }

        public IConfig Config { get; private set; }

        public void Dispose()
        {
            Directory.Delete(_directory, true);
        }
    }
}
