using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LORVIVIO.Configuration;
using LORVIVIO.Pipeline.Automation.Common;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.SourceControlPerforce;
using Xunit;

namespace LORVIVIO.Tests.AutomationServer
{
    /// <summary>
    /// The server roles whose tasks make jobs from monitored changelists or take enqueued jobs, each run as the
    /// server (089) and the worker host stand-in serving that role, on a copy of toolsroot/ with its shipped task
    /// and processor settings and a stand-in Perforce depot: the jobs are made once, dispatched to the worker and
    /// end with the result of the role's job processor (or fail when the project has none).
    /// </summary>
    [Collection("Perforce depot")]
    public class ServerRoleTests : IDisposable
    {
        private readonly StandInDepot m_Depot = new StandInDepot();
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "089-roles-" + Path.GetRandomFileName());
        private readonly string m_Bin = Path.Combine(Path.GetDirectoryName(ToolsRoot.Directory), "bin");
        private readonly List<string> m_WorkerOutput = new List<string>();
        private Process m_Server;
        private Process m_Worker;
        private string m_ServerClient;
        private string m_WorkerRoot;

        [Fact]
        public void CodeBuilderBuildsTheSolutionOnceForEachOfTwoChangelistsOfOnePoll()
        {
            // Both changelists reach the server in one poll: one job each, built by the code compiler.
            string[] output = Run("codebuilder2", "CodeBuilder2", 2, () => SubmitEach("src/dev/game/a.cpp", "src/dev/game/b.cpp"));

            Assert.Equal(2, output.Length);
            Assert.All(output, o => Assert.Contains("Completed on", o));
            Assert.All(output, o => Assert.Contains("game -&gt; ", o));
            Assert.Contains("CL3", output[0] + output[1]);
            Assert.Contains("CL2", output[0] + output[1]);
            Assert.Equal(2, Printed("run by CodeBuilder2JobProcessor: Completed"));
        }

        [Fact]
        public void ScriptBuilderCompilesTheScriptsOfTheProjectThroughXge()
        {
            string[] output = Run("scriptbuilder", "ScriptBuilder", 1, () => SubmitEach("script/dev/main.sc"));

            Assert.Contains("Completed on", output[0]);
            Assert.Contains("main.sc: 5 lines, 1 procedures compiled", output[0]);
            Assert.Equal(1, Printed("run by ScriptBuilderJobProcessor: Completed"));
        }

        [Fact]
        public void SmokeTesterHandsTheJobOfANewerExecutableToItsProcessorOnTheClientItNames()
        {
            // The server watches the executable in a workspace rooted at the project (the worker keeps its own).
            using (P4API.P4Connection p4 = new P4API.P4Connection { Port = m_Depot.Port, User = StandInDepot.User, Client = "project_ws" })
            {
                p4.Connect();
                P4API.P4Form client = p4.Fetch_Form("client", "project_ws");
                client["Root"] = Path.Combine(m_Root, "project");
                client.ArrayFields["View"] = new[] { "//depot/... //project_ws/..." };
                p4.Save_Form(client);
            }
            m_ServerClient = "project_ws";
            // The worker copies the executable it runs into its build folder: it has a tools root of its own, as a
            // worker machine has.
            m_WorkerRoot = m_Root + "-worker";
            ToolsRoot.CopyTo(m_WorkerRoot);

            // The executable's submit description names the code changelist it was built from.
            string[] output = Run("smoketester", "SmokeTester", 1, () =>
            {
                string exe = Path.Combine(m_Root, "project", "build", "dev", "game_win64_bankrelease.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(exe));
                File.WriteAllText(exe, "game");
                using (P4 p4 = m_Depot.Connect("project_ws"))
                {
                    p4.Run("add", exe);
                    p4.Run("submit", "-d", "Game build.CL1");
                }
            });

            // The processor syncs the build and launches the game on its x64 target, whose machine specs come
            // from WMI (Windows only): here the job fails there. (The task keeps no results of its jobs.)
            Assert.Contains("Errors on", output[0]);
            Assert.Contains("failed in SmokeTestJobProcessor", output[0]);
            Assert.Equal(1, Printed("run by SmokeTestJobProcessor: Errors"));
        }

        [Theory]
        [InlineData("cutsceneexport", "CreateCutscenes", "assets/cuts/tb_intro/data.cutxml,assets/cuts/tb_outro/data.cutxml", "#Cutscene")]
        [InlineData("framecapture", "DetectFrameCaptureData", "assets/capture/tb_intro.txt", "#ERRCAPBUILD=tb_intro")]
        [InlineData("cutscenescripter", "IvAddDefinesTask", "", null)]
        public void JobsOfARoleWithNoProcessorAreDispatchedAndFail(string role, string capability, string files, string token)
        {
            // Each changelist with the role's token makes one job (two in one poll make two); the cutscene scripter
            // takes a job enqueued for files.
            string[] changes = files.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] output = Run(role, capability, System.Math.Max(1, changes.Length), () =>
            {
                foreach (string file in changes)
                    Submit(file, "Export " + token);
                if (0 == changes.Length)
                    Assert.True(new AutomationServiceConsumer(new Uri("net.tcp://127.0.0.1:7000/automation.svc")).EnqueueJob(
                        new Job(ToolsRoot.Config.Project.DefaultBranch, CapabilityType.IvAddDefinesTask, new[] { "//depot/assets/cuts/tb_intro/data.cutxml" })));
            });

            Assert.All(output, o => Assert.Contains("Errors on", o));
            Assert.All(output, o => Assert.Contains("Result: JobResult failed", o));
            Assert.All(output, o => Assert.Contains("No job processor takes job", o));
            Assert.Equal(output.Length, Printed("run by no processor: Errors"));
        }

        [Fact]
        public void AWorkerHandsAJobOnlyToAProcessorOfItsRole()
        {
            CommandOptions options = new CommandOptions(new string[0], new LORVIVIO.Base.OS.LongOption[0]);
            IList<IJobProcessor> processors = AutomationWorkerHost.WorkerService.LoadProcessors(options,
                new FileTransferServiceConsumer(options.Config, new Uri("net.tcp://127.0.0.1:7010/FileTransfer.svc")));
            IJobProcessor processor;

            Assert.Null(AutomationWorkerHost.WorkerService.RunProcessor(processors, new FrameCaptureJob(), out processor));
            Assert.Null(processor);
            // The smoke tester's jobs (the server task's role) go to the smoke test processor.
            Assert.Contains(processors, p => p.GetType().Name == "SmokeTestJobProcessor" && (p.Role & CapabilityType.SmokeTestServer) != 0);
        }

        /// <summary>
        /// Start the server with the role and a worker serving the capability, make the jobs and return what
        /// fetching each job that ran printed, in the order they ran.
        /// </summary>
        private string[] Run(string role, string capability, int jobs, Action makeJobs)
        {
            ToolsRoot.CopyTo(m_Root);
            // The dispatch schemes and smoke test definitions hand their jobs to this machine.
            foreach (string scheme in Directory.GetFiles(Path.Combine(m_Root, "etc", "automation"), "*.xml", SearchOption.AllDirectories))
                File.WriteAllText(scheme, File.ReadAllText(scheme).Replace("buildmachine", Environment.MachineName.ToLowerInvariant()));

            m_Server = Start("LORVIVIO.Pipeline.Automation.ServerHost.exe", "--role " + role, null);
            Thread.Sleep(5000);
            m_Worker = Start("AutomationWorkerHost.exe", String.Format("serve {0} {1}", jobs, capability), m_WorkerOutput);
            // The server takes its changelist baseline once it is up (the worker registers then).
            for (int n = 0; n < 60 && 0 == Printed("registered with"); ++n)
                Thread.Sleep(1000);
            Thread.Sleep(5000);
            makeJobs();

            Regex ran = new Regex(@"^Job (\S+) run by ");
            string[] jobIds = new string[0];
            for (int n = 0; n < 180 && jobIds.Length < jobs; ++n)
            {
                Thread.Sleep(1000);
                lock (m_WorkerOutput)
                    jobIds = m_WorkerOutput.Select(l => ran.Match(l)).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
            }
            Assert.True(jobs == jobIds.Length, String.Join("\n", m_WorkerOutput));
            // No job is made or run twice.
            Thread.Sleep(10000);
            lock (m_WorkerOutput)
                Assert.Equal(jobs, m_WorkerOutput.Count(l => ran.IsMatch(l)));
            Assert.Equal(jobs, new AutomationAdminConsumer(new Uri("net.tcp://127.0.0.1:7000/automation.svc")).Monitor().Sum(t => t.Jobs.Count()));

            List<string> fetched = new List<string>();
            foreach (string jobId in jobIds)
            {
                using (Process fetch = Start("AutomationWorkerHost.exe", "fetch " + jobId, null, false))
                {
                    System.Threading.Tasks.Task<string> errors = fetch.StandardError.ReadToEndAsync();
                    string output = fetch.StandardOutput.ReadToEnd();
                    Assert.True(fetch.WaitForExit(120000));
                    fetched.Add(output + errors.Result);
                }
            }
            return (fetched.ToArray());
        }

        /// <summary>
        /// Submit each file (under the depot root) in a changelist of its own.
        /// </summary>
        private void SubmitEach(params string[] files)
        {
            foreach (string file in files)
                Submit(file, "Change " + file);
        }

        private void Submit(string file, string description)
        {
            string local = Path.Combine(m_Depot.WorkspaceRoot, file);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllText(local, file);
            using (P4 p4 = m_Depot.Connect(StandInDepot.Client))
            {
                p4.Run("add", local);
                p4.Run("submit", "-d", description);
            }
        }

        private int Printed(string text)
        {
            lock (m_WorkerOutput)
                return (m_WorkerOutput.Count(l => l.Contains(text)));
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
            info.EnvironmentVariables["RS_TOOLSROOT"] = (null != m_WorkerRoot && arguments.StartsWith("serve")) ? m_WorkerRoot : m_Root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["P4PORT"] = m_Depot.Port;
            info.EnvironmentVariables["P4USER"] = StandInDepot.User;
            info.EnvironmentVariables["P4CLIENT"] = (null != m_ServerClient && program.StartsWith("LORVIVIO")) ? m_ServerClient : StandInDepot.Client;
            // The programs the job processors start are found on PATH (code compiler, script compiler) and in
            // Incredibuild's folder (XGE console); the script editor's XGE files are in the user's documents.
            info.EnvironmentVariables["RS_INCREDIBUILD_DIR"] = m_Bin;
            info.EnvironmentVariables["PATH"] = m_Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["userprofile"] = Path.Combine(m_Root, "etc", "automation", "scriptbuilder");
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
                // Enter stops the server; it saves its tasks' state and exits.
                m_Server.StandardInput.WriteLine();
                if (!m_Server.WaitForExit(30000))
                    m_Server.Kill();
            }
            if (null != m_Worker && !m_Worker.WaitForExit(10000))
                m_Worker.Kill();
            m_Depot.Dispose();
            foreach (string root in new[] { m_Root, m_WorkerRoot }.Where(r => null != r))
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
