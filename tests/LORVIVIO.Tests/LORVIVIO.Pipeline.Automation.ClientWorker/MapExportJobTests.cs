using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;
using LORVIVIO.Interop.Autodesk3dsmax;
using LORVIVIO.Pipeline.Automation.Common.Export;
using LORVIVIO.Pipeline.Automation.Common.Jobs;
using LORVIVIO.Pipeline.Automation.Common.Triggers;
using LORVIVIO.Pipeline.Automation.Consumers;
using LORVIVIO.SourceControl.Perforce;
using LORVIVIO.Tests.Configuration;
using LORVIVIO.Tests.SourceControlPerforce;
using Microsoft.Win32;
using Xunit;

namespace LORVIVIO.Tests.AutomationClientWorker
{
    /// <summary>
    /// Map export jobs as a worker runs them: the worker host's processors (084) are handed a map export job for a
    /// submitted changelist; MapExportJobProcessor syncs it from the stand-in depot and exports each source file
    /// through the 3ds Max stand-in (bin/3dsmax.exe, found as the installed 3ds Max 2015), and the job's log goes to
    /// the automation server's file transfer service (the server runs as its own process on a copy of toolsroot/).
    /// </summary>
    [Collection("Perforce depot")]
    public class MapExportJobTests : IDisposable
    {
        private static readonly String MaxKey = MaxVersion.Autodesk3dsmax2015.RegistryKey(true);
        private readonly StandInDepot m_Depot = new StandInDepot();
        private readonly Dictionary<String, String> m_Saved = new Dictionary<String, String>();
        private readonly String m_Root = Path.Combine(Path.GetTempPath(), "084-mapexport-" + Path.GetRandomFileName());
        private readonly System.Diagnostics.Process m_Server;
        private readonly Uri m_FileTransferUri = new Uri("net.tcp://127.0.0.1:7010/FileTransfer.svc");

        public MapExportJobTests()
        {
            ToolsRoot.CopyTo(m_Root);
            SetVariable("RS_TOOLSROOT", m_Root);
            SetVariable("MONO_IOMAP", "all");
            SetVariable("P4PORT", m_Depot.Port);
            SetVariable("P4USER", StandInDepot.User);
            SetVariable("P4CLIENT", StandInDepot.Client);
            LogFactory.Initialize();
            // The server process hosts the file transfer service the job's log goes to.
            String server = Path.Combine(Path.GetDirectoryName(ToolsRoot.Directory), "bin", "LORVIVIO.Pipeline.Automation.ServerHost.exe");
            m_Server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "\"" + server + "\" --role commandrunner")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(server) });
            m_Server.OutputDataReceived += (sender, e) => { };
            m_Server.ErrorDataReceived += (sender, e) => { };
            m_Server.BeginOutputReadLine();
            m_Server.BeginErrorReadLine();
            System.Threading.Thread.Sleep(5000);
        }

        [Fact]
        public void ExportsEachSourceFileOfTheChangelistThrough3dsMax()
        {
            Install3dsMax();
            String export = Path.Combine(m_Depot.WorkspaceRoot, "export", "maps", "testbed.xml");
            IJobResult result = Run(Submit("testbed.max"), export, out String processor);

            Assert.Equal("MapExportJobProcessor", processor);
            Assert.True(result.Succeeded);
            Assert.EndsWith("testbed.max", XDocument.Load(export).Root.Attribute("filename").Value);
        }

        [Fact]
        public void FailsWhen3dsMaxCannotOpenTheSourceOrIsNotInstalled()
        {
            Install3dsMax();
            String export = Path.Combine(m_Depot.WorkspaceRoot, "export", "maps", "missing.xml");
            Changelist change = Submit("other.max");
            File.Delete(Path.Combine(m_Depot.WorkspaceRoot, "maps", "other.max"));
            Assert.False(Run(change, export, out String processor).Succeeded);
            Assert.False(File.Exists(export));

            Registry.LocalMachine.DeleteSubKeyTree(MaxKey, false);
            Assert.False(Run(Submit("third.max"), export, out processor).Succeeded);
        }

        /// <summary>
        /// Submit a 3ds Max file under maps/ in the depot; its changelist.
        /// </summary>
        private Changelist Submit(String name)
        {
            String file = Path.Combine(m_Depot.WorkspaceRoot, "maps", name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "scene " + name);
            using (P4 p4 = m_Depot.Connect(StandInDepot.Client))
            {
                p4.Run("add", file);
                p4.Run("submit", "-d", "Map " + name);
                int number = int.Parse(p4.Run("changes", "-m", "1").Records[0]["change"]);
                return (new Changelist(p4, number));
            }
        }

        /// <summary>
        /// Hand a map export job of the changelist's source file, exporting to the file given, to the worker's
        /// processors; the result and the processor that took the job.
        /// </summary>
        private IJobResult Run(Changelist change, String export, out String processorName)
        {
            CommandOptions options = new CommandOptions(new String[0], new LORVIVIO.Base.OS.LongOption[0]);
            IList<IJobProcessor> processors = AutomationWorkerHost.WorkerService.LoadProcessors(options,
                new FileTransferServiceConsumer(options.Config, m_FileTransferUri));
            MapExportJob job = new MapExportJob();
            job.Trigger = new ChangelistTrigger(change);
            String source = Path.Combine(m_Depot.WorkspaceRoot, "maps", Path.GetFileName(change.Files.First()));
            job.ExportProcesses = new[] { new ExportProcess(source, new[] { export }, new String[0], new LORVIVIO.Platform.Platform[0]) };

            IJobResult result = AutomationWorkerHost.WorkerService.RunProcessor(processors, job, out IJobProcessor processor);
            processorName = processor.GetType().Name;
            return (result);
        }

        private void Install3dsMax()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MaxKey))
                key.SetValue("Installdir", Path.Combine(Path.GetDirectoryName(ToolsRoot.Directory), "bin"));
        }

        private void SetVariable(String name, String value)
        {
            m_Saved[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            m_Server.StandardInput.WriteLine();
            if (!m_Server.WaitForExit(30000))
                m_Server.Kill();
            Registry.LocalMachine.DeleteSubKeyTree(MaxKey, false);
            foreach (KeyValuePair<String, String> saved in m_Saved)
                Environment.SetEnvironmentVariable(saved.Key, saved.Value);
            m_Depot.Dispose();
            try { Directory.Delete(m_Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
