using System;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Tests.Configuration
{
    /// <summary>
    /// The repository's toolsroot/, as RS_TOOLSROOT, and the configuration loaded from it. Tests that use
    /// it are in the "RS_TOOLSROOT" collection, apart from tests that point RS_TOOLSROOT elsewhere.
    /// </summary>
    internal static class ToolsRoot
    {
        private static readonly Lazy<IConfig> _config = new Lazy<IConfig>(() =>
        {
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", Directory);
            return ConfigFactory.CreateConfig(NullLog.Default);
        });

        /// <summary>
        /// toolsroot/ beside LORVIVIO.sln, found walking up from the test assembly.
        /// </summary>
        public static string Directory
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "LORVIVIO.sln")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "toolsroot");
            }
        }

        public static IConfig Config
        {
            get { return _config.Value; }
        }

        /// <summary>
        /// Copies toolsroot/ into the folder, without the logs, job files and automation task state that runs leave
        /// in it.
        /// </summary>
        public static void CopyTo(string root)
        {
            foreach (string file in System.IO.Directory.GetFiles(Directory, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(Directory.Length + 1);
                if (relative.StartsWith("logs") || relative.StartsWith("tmp") || relative.Contains("automation" + Path.DirectorySeparatorChar + "local"))
                    continue;
                string target = Path.Combine(root, relative);
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// Copies toolsroot/ into the folder, as CopyTo does, and adds a second project, "second", whose only
        /// (default) branch is "release".
        /// </summary>
        public static void CopyWithSecondProject(string root)
        {
            CopyTo(root);
            string meta = Path.Combine(root, "Configuration.meta");
            File.WriteAllText(meta, File.ReadAllText(meta).Replace("</Projects>",
                "  <Item><Key>second</Key><FriendlyName>Second</FriendlyName>" +
                "<RootDirectory>$(toolsroot)/second</RootDirectory>" +
                "<ConfigurationFilename>$(root)/project.xml</ConfigurationFilename></Item>\n  </Projects>"));
            System.IO.Directory.CreateDirectory(Path.Combine(root, "second"));
            File.WriteAllText(Path.Combine(root, "second", "project.xml"),
                File.ReadAllText(Path.Combine(root, "project", "project.xml"))
                    .Replace("<branches default=\"dev\">", "<branches default=\"release\">")
                    .Replace("<Name>dev</Name>", "<Name>release</Name>"));
        }

        /// <summary>
        /// A path under toolsroot/, in this platform's full form.
        /// </summary>
        public static string FullPath(params string[] parts)
        {
            string path = Directory;
            foreach (string part in parts)
                path = Path.Combine(path, part);
            return Path.GetFullPath(path);
        }
    }
}
