/*
 * Checks that BootstrapperApp.Main starts the program named after "-toolsconfig", passes it the
 * remaining arguments and returns its exit code. A throwaway echo program, compiled into a fresh
 * temp folder, reports what it received through a file it writes.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using BootStrapper;
using LORVIVIO.Tests.Configuration;
using Microsoft.CSharp;
using Xunit;

namespace LORVIVIO.Tests.BootStrapper
{
    /// <summary>
    /// Tests in the RS_TOOLSROOT collection run one at a time, since they set process-wide
    /// environment variables.
    /// </summary>
    [Collection("RS_TOOLSROOT")]
    public class BootstrapperAppTests
    {
        /// <summary>
        /// Builds a small program that writes its arguments and working folder to a file and
        /// exits with the number of arguments.
        /// </summary>
        private static String BuildEchoApp(String folder)
        {
            String exe = Path.Combine(folder, "echo.exe");
            CompilerParameters parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class P { static int Main(string[] a) { System.IO.File.WriteAllText(\"seen.txt\", " +
                "string.Join(\"|\", a) + \"\\n\" + System.Environment.CurrentDirectory); return a.Length; } }");
            Assert.False(results.Errors.HasErrors);
            return exe;
        }

        [Fact]
        public void RunsACopyWithTheArgumentsAfterTheAppPathAndReturnsItsExitCode()
        {
            String folder = Path.Combine(Path.GetTempPath(), "bootstrapper-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            String currentDirectory = Environment.CurrentDirectory;
            Environment.SetEnvironmentVariable("RS_TOOLSROOT", ToolsRoot.Directory);
            try
            {
                String exe = BuildEchoApp(folder);

                // "a b" must arrive as a single argument, so the program sees 2 arguments and
                // writes the line a b|-x.
                int exitCode = BootstrapperApp.Main(new String[] { "-toolsconfig", exe, "a b", "-x" });

                Assert.Equal(2, exitCode);
                // The program writes seen.txt relative to its working folder, so finding the file
                // here also shows it was started in folder.
                String[] seen = File.ReadAllText(Path.Combine(folder, "seen.txt")).Split('\n');
                Assert.Equal("a b|-x", seen[0]);
                // Both paths go through GetFullPath and drop a trailing slash, so the same folder
                // compares equal however it is written.
                Assert.Equal(Path.GetFullPath(folder).TrimEnd('/'), Path.GetFullPath(seen[1]).TrimEnd('/'));
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
                Directory.Delete(folder, true);
            }
        }
    }
}
