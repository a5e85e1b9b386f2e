using System;
using System.IO;
using System.Xml.Serialization;
using LORVIVIO.TechArt.Automation.Tasks;
using Xunit;

namespace LORVIVIO.Tests.TechArtAutomation
{
    /// <summary>
    /// An automation task read from its XML form and run: its managed process is started in the
    /// working directory and its output is kept in the process log of the task's cache.
    /// </summary>
    [Collection("LogFactory")]
    public class ProcessTaskTests : IDisposable
    {
        private readonly String _dir;

        public ProcessTaskTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "145-scratch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "work"));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ProcessTaskRunsItsProcessAndLogsItsOutput()
        {
            String xml = String.Format(
                "<LORVIVIO.TechArt.Automation.Tasks.ProcessTask>" +
                "<ID>{0}</ID><Description>Echo</Description>" +
                "<WorkingDirectory>{1}</WorkingDirectory><FilePath>/bin/sh</FilePath>" +
                "<ResponseTimeoutInMinutes>1</ResponseTimeoutInMinutes>" +
                "<Arguments>-c \"echo started; pwd; echo done &gt; out.txt\"</Arguments>" +
                "</LORVIVIO.TechArt.Automation.Tasks.ProcessTask>",
                Guid.NewGuid(), Path.Combine(_dir, "work"));
            ProcessTask task = (ProcessTask)new XmlSerializer(typeof(ProcessTask)).Deserialize(new StringReader(xml));

            task.Execute(null, Path.Combine(_dir, "cache"));

            Assert.Equal("done", File.ReadAllText(Path.Combine(_dir, "work", "out.txt")).Trim());
            String[] log = File.ReadAllLines(Path.Combine(_dir, "cache", "Process", "process.log"));
            Assert.Equal(new[] { "started", Path.Combine(_dir, "work") }, log);
        }
    }
}
