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
        private string m_WorkerClient;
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
        public void ScriptBuilderRunsThePostbuildCommandsOfAJobWhosePrebuildFailed()
        {
            // The prebuild fails, so the scripts are not compiled: the postbuild still runs and is told the build failed.
            string[] output = Run("scriptbuilder", "ScriptBuilder", 1, () =>
            {
                string dispatch = Path.Combine(m_Root, "etc", "automation", "scriptbuilder", "dispatch.xml");
                File.WriteAllText(dispatch, File.ReadAllText(dispatch).Replace("rebuild=\"false\"", "rebuild=\"false\" prebuild_commands=\"exit 1\" " +
                    "postbuild_commands=\"echo postbuild ran after a build that succeeded: $LORVIVIO_AUTOMATION_SCRIPTBUILDER_BUILD_SUCCEEDED\""));
                SubmitEach("script/dev/main.sc");
            });

            Assert.Contains("Errors on", output[0]);
            Assert.Contains("postbuild ran after a build that succeeded: False", output[0]);
            Assert.DoesNotContain("procedures compiled", output[0]);
        }

        [Fact]
        public void SmokeTesterHandsTheJobOfANewerExecutableToItsProcessorOnTheClientItNames()
        {
            // The server watches the executable in a workspace rooted at the project (the worker keeps its own).
            m_ServerClient = ProjectWorkspace("project_ws", m_Root);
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

        [Fact]
        public void CutsceneRpfBuilderBuildsTheExportedSceneOfEachChangelistAndSubmitsItsArchive()
        {
            // The worker builds through the engine on a tools root of its own, synced in a workspace rooted at its
            // project: its Win64 target enabled with the Ragebuilder stand-in, the content of builds.xml (the tb_shots
            // mission folder) and the programs of bin/ where the tools root's ironlib and bin folders hold them.
            m_WorkerRoot = m_Root + "-worker";
            ToolsRoot.CopyTo(m_WorkerRoot);
            Replace("Configuration.meta", "</ConfigurationFilename>", "</ConfigurationFilename><LocalConfigurationFilename>$(root)/project.local.xml</LocalConfigurationFilename>");
            File.WriteAllText(Path.Combine(m_WorkerRoot, "project", "project.local.xml"), "<local><branches default=\"dev\"><branch name=\"dev\">" +
                "<targets><target platform=\"win64\" enabled=\"true\" /></targets></branch></branches></local>");
            Replace(Path.Combine("project", "project.xml"), "<Name>dev</Name>", "<Name>dev</Name><Rage><Ragebuilders><Ragebuilder platform=\"Win64\">" +
                "<Executable>$(toolsroot)/ironlib/lib/ragebuilder.exe</Executable><Arguments>-nopopups</Arguments></Ragebuilder></Ragebuilders></Rage>");
            Replace(Path.Combine("etc", "content", "content.xml"), "levels.xml", "builds.xml");
            foreach (string link in new[] { "ironlib/lib", "ironlib/bin/anim", "bin/anim" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_WorkerRoot, link)));
                Process.Start("ln", String.Format("-s \"{0}\" \"{1}\"", m_Bin, Path.Combine(m_WorkerRoot, link))).WaitForExit();
            }
            m_WorkerClient = ProjectWorkspace("worker_ws", m_WorkerRoot);

            // Each changelist holds the sample's exported scene; its description names the animation and the mission
            // folder the scene is built in.
            string scene = ToolsRoot.FullPath("project", "assets", "export", "anim", "cutscene", "tb_scene.zip");
            string[] output = Run("cutscenerpfbuilder", "CutSceneRPFBuilder", 2, () =>
            {
                foreach (string name in new[] { "tb_scene", "tb_scene2" })
                    Submit("assets/export/anim/cutscene/" + name + ".zip", "Export #AnimationName=" + name + " #CutSceneName=tb_shots", scene);
            });

            Assert.All(output, o => Assert.Contains("Result: SubmittedChangelistJobResult succeeded", o));
            Assert.All(output, o => Assert.Contains("Published 1 file(s)", o));
            using (P4 p4 = m_Depot.Connect(StandInDepot.Client))
                Assert.Equal("2", p4.Run("files", "//depot/build/dev/publish/anim/cutscene/cuts_tb_shots.rpf").Records.Single()["rev"]);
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

        private void Submit(string file, string description, string from = null)
        {
            string local = Path.Combine(m_Depot.WorkspaceRoot, file);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            if (null == from)
                File.WriteAllText(local, file);
            else
                File.Copy(from, local);
            using (P4 p4 = m_Depot.Connect(StandInDepot.Client))
            {
                p4.Run("add", local);
                p4.Run("submit", "-d", description);
            }
        }

        /// <summary>
        /// A workspace of the depot with the name, rooted at the project folder of a tools root; its name.
        /// </summary>
        private string ProjectWorkspace(string name, string root)
        {
            using (P4API.P4Connection p4 = new P4API.P4Connection { Port = m_Depot.Port, User = StandInDepot.User, Client = name })
            {
                p4.Connect();
                P4API.P4Form client = p4.Fetch_Form("client", name);
                client["Root"] = Path.Combine(root, "project");
                client.ArrayFields["View"] = new[] { String.Format("//depot/... //{0}/...", name) };
                p4.Save_Form(client);
            }
            return (name);
        }

        /// <summary>
        /// Replace text in a file of the worker's tools root.
        /// </summary>
        private void Replace(string file, string text, string with)
        {
            string path = Path.Combine(m_WorkerRoot, file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(text, with));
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
            info.EnvironmentVariables["P4CLIENT"] = (program.StartsWith("LORVIVIO") ? m_ServerClient : m_WorkerClient) ?? StandInDepot.Client;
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
