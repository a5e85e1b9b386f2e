/*
 * Runs ReportUtility.exe from the test output folder with -r yes and the short -l option, with
 * RS_TOOLSROOT set to the repository's toolsroot folder. It expects the level to be accepted, and
 * the program then to stop because no files were given. The RS_TOOLSROOT collection keeps this
 * test apart from others that rely on that setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.ReportUtility
{
    /// <summary>
    /// ReportUtility's command line: the level is given with its one-letter option.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class ReportUtilityTests
    {
        [Fact]
        public void ShortLevelOptionIsReadAndFilesAreThenRequired()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportUtility.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe,
                (mono ? "\"" + exe + "\" " : "") + "-r yes -l testbed");
            info.UseShellExecute = false;
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder to the folder holding LORVIVIO.sln; that folder's
            // toolsroot subfolder becomes RS_TOOLSROOT.
            while (!File.Exists(Path.Combine(root, "LORVIVIO.sln")))
                root = Path.GetDirectoryName(root);
            info.EnvironmentVariables["RS_TOOLSROOT"] = Path.Combine(root, "toolsroot");
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Casting the exit code to sbyte lets -1 match whether the OS reports it as -1 or
                // as 255, since both have the low byte 0xFF.
                Assert.Equal(-1, (int)(sbyte)process.ExitCode);
                Assert.Contains("No files specified.", output);
            }
        }
    }
}
