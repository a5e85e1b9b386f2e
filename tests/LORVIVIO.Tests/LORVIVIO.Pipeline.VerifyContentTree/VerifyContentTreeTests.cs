using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.VerifyContentTree
{
    /// <summary>
    /// Runs the program, as its own process (it reads the process command line and shuts the application log
    /// down), on a copy of toolsroot/ whose content tree the test changes.
    /// </summary>
    public class VerifyContentTreeTests
    {
        /// <summary>
        /// Runs the program on a copy of toolsroot/ whose content.xml text has <paramref name="text"/> replaced;
        /// its exit code, and what it wrote to standard error in <paramref name="errors"/>.
        /// </summary>
        private static int Verify(string text, string with, out string errors)
        {
            string root = Path.Combine(Path.GetTempPath(), "114-toolsroot-" + Path.GetRandomFileName());
            try
            {
                foreach (string file in Directory.GetFiles(ToolsRoot.Directory, "*", SearchOption.AllDirectories))
                {
                    string relative = file.Substring(ToolsRoot.Directory.Length + 1);
                    if (relative.StartsWith("logs"))
                        continue;
                    string target = Path.Combine(root, relative);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string content = Path.Combine(root, "etc", "content", "content.xml");
                File.WriteAllText(content, File.ReadAllText(content).Replace(text, with));

                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.VerifyContentTree.exe");
                bool mono = Type.GetType("Mono.Runtime") != null;
                ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
                {
                    UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                info.EnvironmentVariables["RS_TOOLSROOT"] = root;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process process = Process.Start(info))
                {
                    // Errors are written to standard error.
                    System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    errors = error.Result;
                    return process.ExitCode;
                }
            }
            finally
            {
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        [Fact]
        public void FailsAndNamesAProcessorThatIsNotLoaded()
        {
            // The branch's content tree, with its data process naming a processor that no assembly exports.
            string errors;
            Assert.Equal(1, Verify("LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", "TestProcessors.Missing", out errors));
            Assert.Contains("Processor 'TestProcessors.Missing' is not loaded.", errors);
            Assert.Contains("Content-Tree validation failed.", errors);
        }

        [Fact]
        public void FailsOnATreeThatIncludesAMissingFile()
        {
            string errors;
            Assert.Equal(1, Verify("<xi:include href=\"levels.xml\" />", "<xi:include href=\"missing.xml\" />", out errors));
            Assert.Contains("Content-Tree validation failed.", errors);
        }
    }
}
