/*
 * Runs the IsPlatformEnabled program in-process by calling its non-public static Main through
 * reflection and checks the exit code. RS_TOOLSROOT points at either the shared tools root, where
 * win64 is disabled, or a temporary copy whose dev branch enables it through a local configuration
 * file. Run swaps that variable and restores it afterwards. The class is in the RS_TOOLSROOT
 * collection, so its tests do not run in parallel with others that touch the variable.
 */
using System;
using System.IO;
using System.Reflection;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.IsPlatformEnabled
{
    /// <summary>
    /// Runs the program's entry point against toolsroot/, whose branch target win64 is disabled, and against a
    /// copy of it whose local project file enables that target.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class IsPlatformEnabledTests
    {
        /// <summary>
        /// Returns the int that Main returns for the given arguments.
        /// </summary>
        private static int Run(string toolsRoot, params string[] args)
        {
            string saved = Environment.GetEnvironmentVariable("RS_TOOLSROOT");
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", toolsRoot);
            try
            {
                // The type is loaded by its assembly-qualified name, with true making a missing
                // type throw; NonPublic is needed because Main is not public.
                MethodInfo main = Type.GetType("LORVIVIO.Pipeline.IsPlatformEnabled.Program, LORVIVIO.Pipeline.IsPlatformEnabled", true)
                    .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                // args is wrapped in an object array because Main takes one string[] parameter;
                // passed bare, its elements would be taken as separate parameters.
                return ((int)main.Invoke(null, new object[] { args }));
            }
            finally
            {
                // The variable is restored even when Main throws.
                Environment.SetEnvironmentVariable("RS_TOOLSROOT", saved);
            }
        }

        /// <summary>
        /// A copy of toolsroot/ (without its logs) whose project names a local file enabling win64 on "dev".
        /// </summary>
        private static string ToolsRootWithWin64Enabled()
        {
            string root = Path.Combine(Path.GetTempPath(), "099-toolsroot-" + Path.GetRandomFileName());
            foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories))
            {
                // The path relative to the tools root is found by cutting off the root and its
                // separator; entries under logs are not copied.
                string relative = file.Substring(ToolsRoot.Directory.Length + 1);
                if (relative.StartsWith("logs"))
                    continue;
                string target = Path.Combine(root, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string meta = Path.Combine(root, "Configuration.meta");
            // Adds a LocalConfigurationFilename right after ConfigurationFilename, pointing at
            // project.local.xml under $(root).
            File.WriteAllText(meta, File.ReadAllText(meta).Replace("</ConfigurationFilename>",
                "</ConfigurationFilename><LocalConfigurationFilename>$(root)/project.local.xml</LocalConfigurationFilename>"));
            // The local file enables the win64 target for the dev branch.
            File.WriteAllText(Path.Combine(root, "project", "project.local.xml"),
                "<local><branches default=\"dev\"><branch name=\"dev\"><targets>" +
                "<target platform=\"win64\" enabled=\"true\" /></targets></branch></branches></local>");
            return (root);
        }

        [Fact]
        public void SucceedsOnlyWhenTheNamedPlatformsTargetsAreEnabled()
        {
            string root = ToolsRootWithWin64Enabled();
            try
            {
                // Only the copy enables win64, so it returns 0 while the original root returns 1.
                // The two calls also differ in the case of the platform name.
                Assert.Equal(0, Run(root, "Win64"));
                Assert.Equal(1, Run(ToolsRoot.Directory, "win64"));
            }
            finally
            {
                // The copy is removed even when an assertion fails.
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        [Fact]
        public void FailsWhenNoPlatformIsNamed()
        {
            // With no platform named, the program exits with 1.
            Assert.Equal(1, Run(ToolsRoot.Directory));
        }
    }
}
