using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;

namespace LORVIVIO.Tests.AutomationClientWorker
{
    /// <summary>
    /// Command runner jobs as the build farm runs them: the automation server (089, role commandrunner) makes a job
    /// for a changelist submitted under a command's monitored path, the worker host hands it to 084's
    /// CommandRunnerJobProcessor, and the job's state, result and log are fetched back from the server. All run as
    /// their own processes on a copy of toolsroot/ and a stand-in Perforce depot.
    /// </summary>
    [Collection("Perforce depot")]
    public class CommandRunnerJobTests : IDisposable
    {
        private readonly StandInDepot m_Depot = new StandInDepot();
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "084-toolsroot-" + Path.GetRandomFileName());
        private readonly string m_Bin = Path.Combine(Path.GetDirectoryName(ToolsRoot.Directory), "bin");
        private readonly List<string> m_WorkerOutput = new List<string>();
        private Process m_Server;
        private Process m_Worker;

        [Fact]
        public void RunsTheCommandOfASubmittedChangelistAndHandsBackItsResultAndLog()
        {
            string output = RunJob("hello",
                "<command Command=\"/bin/sh\" Args=\"-c &quot;echo hello from the command runner; touch {0}/hello.txt&quot;\" ErrorRegex=\"^ERROR\" WarningRegex=\"^WARNING\" />");

            Assert.Contains("run by CommandRunnerJobProcessor: Completed", string.Join("\n", m_WorkerOutput));
            Assert.Contains("Completed on", output);
            Assert.Contains("Result: JobResult succeeded", output);
            Assert.Contains("hello from the command runner", output);
            Assert.True(File.Exists(Path.Combine(m_Root, "hello.txt")));
        }

        [Fact]
        public void AFailingCommandFailsTheJobAndStopsTheCommandsAfterIt()
        {
            // A failed prebuild fails the job but the main commands still run; the first main command that
            // exits non-zero stops the ones after it.
            string output = RunJob("broken",
                "<prebuild Command=\"exit\" Args=\"1\" />" +
                "<command Command=\"/bin/sh\" Args=\"-c &quot;touch {0}/first.txt&quot;\" ErrorRegex=\"^ERROR\" WarningRegex=\"^WARNING\" />" +
                "<command Command=\"/bin/sh\" Args=\"-c &quot;exit 3&quot;\" ErrorRegex=\"^ERROR\" WarningRegex=\"^WARNING\" />" +
                "<command Command=\"/bin/sh\" Args=\"-c &quot;touch {0}/third.txt&quot;\" ErrorRegex=\"^ERROR\" WarningRegex=\"^WARNING\" />");

            Assert.Contains("run by CommandRunnerJobProcessor: Errors", string.Join("\n", m_WorkerOutput));
            Assert.Contains("Errors on", output);
            Assert.Contains("Result: JobResult failed", output);
            Assert.Contains("aborting on command 2/3", output);
            Assert.True(File.Exists(Path.Combine(m_Root, "first.txt")));
            Assert.False(File.Exists(Path.Combine(m_Root, "third.txt")));
        }

        /// <summary>
        /// Start the server with one command task (its command elements formatted with the toolsroot copy) and a
        /// worker, submit a changelist under the task's path and return what fetching the job printed.
        /// </summary>
        private string RunJob(string name, string commands)
        {
            ToolsRoot.CopyTo(m_Root);
            string commandFolder = Path.Combine(m_Root, "etc", "automation", "commands");
            Directory.CreateDirectory(commandFolder);
            File.WriteAllText(Path.Combine(commandFolder, name + ".xml"), String.Format(
                "<tasks><task name=\"{0}\" machine=\"{1}\"><monitor path=\"//depot/commands/{0}\" />{2}</task></tasks>",
                name, Environment.MachineName.ToLowerInvariant(), String.Format(commands, m_Root)));

            m_Server = Start("LORVIVIO.Pipeline.Automation.ServerHost.exe", "--role commandrunner", null);
            Thread.Sleep(5000);
            m_Worker = Start("AutomationWorkerHost.exe", "serve 1", m_WorkerOutput);
            // The server takes its changelist baseline once it is up (the worker registers then): the changelist
            // is submitted after that, however long a loaded machine takes to start them.
            bool registered = false;
            for (int n = 0; n < 60 && !registered; ++n)
            {
                Thread.Sleep(1000);
                lock (m_WorkerOutput)
                    registered = m_WorkerOutput.Any(l => l.Contains("registered with"));
            }
            Thread.Sleep(5000);

            string trigger = Path.Combine(m_Depot.WorkspaceRoot, "commands", name, "run.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(trigger));
            File.WriteAllText(trigger, "run");
            using (P4 p4 = m_Depot.Connect(StandInDepot.Client))
            {
                p4.Run("add", trigger);
                p4.Run("submit", "-d", "Run " + name);
            }

            Regex ran = new Regex(@"^Job (\S+) run by ");
            string jobId = null;
            for (int n = 0; n < 90 && null == jobId; ++n)
            {
                Thread.Sleep(1000);
                lock (m_WorkerOutput)
                    jobId = m_WorkerOutput.Select(l => ran.Match(l)).Where(m => m.Success).Select(m => m.Groups[1].Value).FirstOrDefault();
            }
            Assert.True(null != jobId, string.Join("\n", m_WorkerOutput));

            using (Process fetch = Start("AutomationWorkerHost.exe", "fetch " + jobId, null, false))
            {
                System.Threading.Tasks.Task<string> errors = fetch.StandardError.ReadToEndAsync();
                string output = fetch.StandardOutput.ReadToEnd();
                Assert.True(fetch.WaitForExit(120000));
                return (output + errors.Result);
            }
        }

        private Process Start(string program, string arguments, List<string> output, bool drain = true)
        {
            string exe = Path.Combine(m_Bin, program);
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = m_Bin,
            };
            info.EnvironmentVariables["RS_TOOLSROOT"] = m_Root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["P4PORT"] = m_Depot.Port;
            info.EnvironmentVariables["P4USER"] = StandInDepot.User;
            info.EnvironmentVariables["P4CLIENT"] = StandInDepot.Client;
            Process process = Process.Start(info);
            if (drain)
            {
                process.OutputDataReceived += (sender, e) => { if (null != e.Data && null != output) lock (output) output.Add(e.Data); };
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            return (process);
        }

        public void Dispose()
        {
            if (null != m_Server)
            {
                // Enter stops the server; it saves its task's state and exits.
                m_Server.StandardInput.WriteLine();
                if (!m_Server.WaitForExit(30000))
                    m_Server.Kill();
            }
            if (null != m_Worker && !m_Worker.WaitForExit(10000))
                m_Worker.Kill();
            m_Depot.Dispose();
            try { Directory.Delete(m_Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
