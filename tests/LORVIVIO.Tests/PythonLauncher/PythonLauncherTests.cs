/*
 * Runs the launcher executable as a child process from the repository's bin folder. Its
 * configuration and a hello.py script are written to a fresh temp folder, which Dispose removes.
 * The configuration's build root and executable point into bin. Its one profile picks build 3.7 /
 * release and sets TA_BUILD from $(build_major)-$(build_minor). RunLauncher puts bin first on
 * PATH, captures stdout and stderr together and returns the exit code. The tests assert on that
 * combined text, which includes what the python.exe in bin prints about its arguments and
 * environment.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LORVIVIO.Tests.TechArtPythonLauncher
{
    /// <summary>
    /// The Python launcher program run from bin/ as its own process (bin/ on PATH for the
    /// PowerShell stand-in), Perforce off, on a launcher configuration made here whose build is the
    /// Python stand-in in bin/.
    /// </summary>
    public class PythonLauncherTests : IDisposable
    {
        private readonly String _dir;
        private readonly String _binDir;
        private readonly String _configurationPath;

        public PythonLauncherTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "010-scratch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            DirectoryInfo repo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders from the test output folder until one holds LORVIVIO.sln, and
            // takes that folder as the repository root.
            while (!File.Exists(Path.Combine(repo.FullName, "LORVIVIO.sln")))
                repo = repo.Parent;
            _binDir = Path.Combine(repo.FullName, "bin");
            // The database password is not Base64, so the launcher runs without its session database.
            _configurationPath = Path.Combine(_dir, "config.meta");
            // The profile named by ActiveProfileId picks major 3.7 and minor release from the
            // build lists. Those ids are what TA_BUILD's tokens become in the first test.
            File.WriteAllText(_configurationPath,
                "<LORVIVIO__TechArt__Launcher__Configuration type=\"LORVIVIO__TechArt__Launcher__Configuration\">" +
                "<DbPassword>-</DbPassword><ActiveProfileId>default</ActiveProfileId>" +
                "<Build type=\"LORVIVIO__TechArt__Launcher__ConfigurationBuild\"><RootDirectoryPath>" + _binDir + "</RootDirectoryPath>" +
                "<WorkingDirectoryPath>" + _dir + "</WorkingDirectoryPath><ExecutableFilePath>" + Path.Combine(_binDir, "python.exe") + "</ExecutableFilePath></Build>" +
                "<BuildMajorList><Item type=\"LORVIVIO__TechArt__Launcher__ConfigurationBuildMajor\"><Id>3.7</Id><BuildMinorList>" +
                "<Item type=\"LORVIVIO__TechArt__Launcher__ConfigurationBuildMinor\"><Id>release</Id><FriendlyName>Release</FriendlyName></Item>" +
                "</BuildMinorList></Item></BuildMajorList>" +
                "<ProfileList><Item type=\"LORVIVIO__TechArt__Launcher__ConfigurationProfile\"><Id>default</Id>" +
                "<ActiveBuildMajorId>3.7</ActiveBuildMajorId><ActiveBuildMinorId>release</ActiveBuildMinorId>" +
                "<EnvironmentVariables><Item key=\"TA_BUILD\">$(build_major)-$(build_minor)</Item></EnvironmentVariables>" +
                "</Item></ProfileList></LORVIVIO__TechArt__Launcher__Configuration>");
            // The first test expects this script's text to appear in the output.
            File.WriteAllText(Path.Combine(_dir, "hello.py"), "print('hello')");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private int RunLauncher(String arguments, out String output)
        {
            String exe = Path.Combine(_binDir, "PythonLauncher.exe");
            // Under Mono the .exe is started through the mono command, with the exe path as its
            // first argument. Otherwise the exe is run directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = _dir,
            };
            // With bin first on PATH, programs the launcher starts by name are found in bin before
            // any system copy.
            info.EnvironmentVariables["PATH"] = _binDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(info))
            {
                // Closing stdin at once means the child sees end of input instead of waiting if it
                // ever reads input.
                process.StandardInput.Close();
                // stderr is drained in the background while stdout is read to the end. Reading the
                // two one after the other could block if the child filled the stderr pipe while
                // the test waited on stdout.
                System.Threading.Tasks.Task<String> errors = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + errors.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void LaunchesPythonWithPreparedEnvironmentAndArguments()
        {
            String output;
            // native_args is passed as one quoted string and split into separate arguments for
            // python, giving [hello.py] [--name] [test].
            int exitCode = this.RunLauncher("-config_file \"" + _configurationPath + "\" -no_perforce -headless -native_args \"hello.py --name test\"", out output);

            // Passing output as the failure message shows the launcher's text whenever the exit
            // code is not 0.
            Assert.True(exitCode == 0, output);
            Assert.Contains("python stand-in: [hello.py] [--name] [test]", output);
            // The launcher sets PYTHONHOME to the build root and PYTHONPATH to the configured
            // working directory.
            Assert.Contains("PYTHONHOME=" + _binDir, output);
            Assert.Contains("PYTHONPATH=" + _dir, output);
            Assert.Contains("TA_BUILD=3.7-release", output);
            Assert.Contains("print('hello')", output);
            Assert.Contains("Python closed down successfully.", output);
        }

        [Fact]
        public void UnknownProfileOptionFailsBeforePythonStarts()
        {
            String output;
            int exitCode = this.RunLauncher("-config_file \"" + _configurationPath + "\" -no_perforce -headless -profile nosuch -native_args hello.py", out output);

            // An unknown -profile makes the launcher print the error and exit with 1 before
            // anything in bin is started, so none of python.exe's output appears.
            Assert.Equal(1, exitCode);
            Assert.Contains("Failed to resolve the requested profile [nosuch]", output);
            Assert.DoesNotContain("python stand-in", output);
        }
    }
}
