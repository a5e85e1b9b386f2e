/*
 * Copies the shared tools root into a fresh temp folder, turns on a local configuration there,
 * links the test binaries folder in as ironlib/lib, writes two clip folders and a pack schedule,
 * then runs the asset pack executable under mono and reads the resulting zip. Every child process
 * gets the copied root through RS_TOOLSROOT. The finally block removes the link before it deletes
 * the copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ionic.Zip;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.AssetPack
{
    /// <summary>
    /// Runs the program, as its own process, on a copy of toolsroot/ (its Win64 target enabled, its ironlib/lib a
    /// link to the tests' folder where the zip program and the xgConsole stand-in are): the engine builds the
    /// asset pack schedule given on the command line into its zip (a folder's files under its destination, a
    /// recursive folder's files under their relative paths).
    /// </summary>
    public class AssetPackProgramTests
    {
        [Fact]
        public void ScheduleGivenOnTheCommandLineIsBuiltIntoItsZip()
        {
            // A unique name per run keeps parallel or leftover copies apart.
            string root = Path.Combine(Path.GetTempPath(), "082-toolsroot-" + Guid.NewGuid().ToString("N"));
            string lib = Path.Combine(root, "ironlib", "lib");
            try
            {
                // The logs folder of the tools root is skipped; the relative path is the part
                // after the root and its separator, e.g. root/project/x.xml gives project/x.xml.
                foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories)
                    .Where(f => !f.Substring(ToolsRoot.Directory.Length + 1).StartsWith("logs")))
                {
                    string target = Path.Combine(root, file.Substring(ToolsRoot.Directory.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string meta = Path.Combine(root, "Configuration.meta");
                // Inserts a LocalConfigurationFilename right after ConfigurationFilename, so the
                // copy reads the project.local.xml written next, whose one target, win64, is
                // enabled on branch dev.
                File.WriteAllText(meta, File.ReadAllText(meta).Replace("</ConfigurationFilename>",
                    "</ConfigurationFilename><LocalConfigurationFilename>$(root)/project.local.xml</LocalConfigurationFilename>"));
                File.WriteAllText(Path.Combine(root, "project", "project.local.xml"), "<local><branches default=\"dev\"><branch name=\"dev\">" +
                    "<targets><target platform=\"win64\" enabled=\"true\" /></targets></branch></branches></local>");
                // Only the parent ironlib is created, since ln -s must make lib itself; if lib
                // already existed as a folder, the link would be put inside it.
                Directory.CreateDirectory(Path.GetDirectoryName(lib));
                Run("ln", "-s \"" + AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "\" \"" + lib + "\"", root);

                string clips = Path.Combine(root, "input", "clips");
                Directory.CreateDirectory(clips);
                File.WriteAllText(Path.Combine(clips, "idle.clip"), "idle");
                File.WriteAllText(Path.Combine(clips, "walk.clip"), "walk");
                string tree = Path.Combine(root, "input", "tree");
                Directory.CreateDirectory(Path.Combine(tree, "sub"));
                File.WriteAllText(Path.Combine(tree, "top.clip"), "top");
                File.WriteAllText(Path.Combine(tree, "sub", "deep.clip"), "deep");
                string zip = Path.Combine(root, "output", "clips.zip");
                string schedule = Path.Combine(root, "input", "clips_pack.xml");
                File.WriteAllText(schedule, "<Assets><ZipArchive path=\"" + zip + "\"><Directory path=\"" + clips +
                    "\" wildcard=\"*.clip\" destination=\"anims\" /><Directory path=\"" + tree +
                    "\" wildcard=\"*.clip\" recursive=\"true\" /></ZipArchive></Assets>");

                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.AssetPack.exe");
                Assert.Equal(0, Run("mono", "\"" + exe + "\" \"" + schedule + "\" --no-sync", root));
                // Entry names are sorted ordinally, so the check does not depend on the order in
                // which the engine added them.
                using (ZipFile archive = ZipFile.Read(zip))
                    Assert.Equal(new[] { "anims/idle.clip", "anims/walk.clip", "sub/deep.clip", "top.clip" },
                        archive.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal));
            }
            finally
            {
                // The link is removed with rm first, so the recursive delete below does not walk
                // through it into the test binaries folder.
                if (Directory.Exists(lib))
                    Run("rm", "\"" + lib + "\"", Path.GetTempPath());
                // Cleanup errors are swallowed so that they never hide the test's own result.
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>
        /// Starts a program in the test binaries folder with RS_TOOLSROOT set to the given root,
        /// RS_INCREDIBUILD_DIR to the binaries folder and MONO_IOMAP=all for case-insensitive
        /// paths; root sets only the environment, not the working directory.
        /// </summary>
        private static int Run(string program, string args, string root)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, args) { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, RedirectStandardOutput = true };
            info.EnvironmentVariables["RS_TOOLSROOT"] = root;
            info.EnvironmentVariables["RS_INCREDIBUILD_DIR"] = AppDomain.CurrentDomain.BaseDirectory;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Standard output is drained before WaitForExit, so a full pipe cannot stall the
                // child and hang the test.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
