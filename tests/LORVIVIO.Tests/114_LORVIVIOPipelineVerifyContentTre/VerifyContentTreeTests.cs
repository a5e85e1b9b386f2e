using System;
using System.Diagnostics;
using System.IO;
using LORVIVIO.Tests.Configuration;
using Xunit;

namespace LORVIVIO.Tests.VerifyContentTree
{
    /// <summary>
    /// Runs the program, as its own process (it reads the process command line and shuts the application log
    /// down), on a copy of toolsroot/ whose content tree names a processor that no assembly exports.
    /// </summary>
    public class VerifyContentTreeTests
    {
        [Fact]
        public void FailsAndNamesAProcessorThatIsNotLoaded()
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
                // The branch's content tree, with its data process naming a processor that no assembly exports.
                string content = Path.Combine(root, "etc", "content", "content.xml");
                File.WriteAllText(content, File.ReadAllText(content).Replace(
                    "LORVIVIO.Pipeline.Processor.Common.AssetPackProcessor", "TestProcessors.Missing"));

                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LORVIVIO.Pipeline.VerifyContentTree.exe");
                bool mono = Type.GetType("Mono.Runtime") != null;
                ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : "")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                info.EnvironmentVariables["RS_TOOLSROOT"] = root;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process process = Process.Start(info))
                {
                    // Errors are written to standard error.
                    System.Threading.Tasks.Task<string> errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    string output = errors.Result;

                    Assert.Equal(1, process.ExitCode);
                    Assert.Contains("Processor 'TestProcessors.Missing' is not loaded.", output);
                    Assert.Contains("Content-Tree validation failed.", output);
                }
            }
            finally
            {
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
